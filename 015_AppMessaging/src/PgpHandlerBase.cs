/*
 * Declares the abstract callbacks a handler must implement. These cover notifications for packet
 * lists, single packets and several kinds of text, and reports with key and signature details.
 * They also cover option handling on a PgpKeyEditor and OpenSession, which returns such an editor
 * for a name. Nothing else is added to CertificatePacketBase.
 */
namespace App.Messaging
{
    internal abstract class PgpHandlerBase : CertificatePacketBase
    {
        public PgpHandlerBase(object owner) : base(owner)
        {
        }

        public abstract void OnPacketList(ObjectList packets);
        public abstract void OnPacket(PgpPacket packet);
        public abstract void OnRevocation(string text);
        public abstract void OnPassphrase(string text);
        public abstract void OnFingerprint(string text);
        public abstract void OnUserIdentity(string text);
        public abstract void ApplyOptions(PgpKeyEditor editor, bool firstOption, bool secondOption);
        public abstract void OnSignatureDetails(string keyId, string userId, string timestamp, int hashAlgorithm, int keyAlgorithm, string validity, string status, string details, bool isValid);
        public abstract PgpKeyEditor OpenSession(string name);
        public abstract void OnKeyDetails(string keyId, string fingerprint, string userId, string creationTime, string algorithm, string usage, int keyLength, int version);
    }
}

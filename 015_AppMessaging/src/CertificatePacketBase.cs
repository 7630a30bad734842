/*
 * Adds one abstract WriteCertificate(path, format, values) member to AuthenticatorSettings for
 * derived classes to implement.
 */
namespace App.Messaging
{
    internal abstract class CertificatePacketBase : AuthenticatorSettings
    {
        public CertificatePacketBase(object owner) : base(owner)
        {
        }

        public abstract void WriteCertificate(string path, string format, string[] values);
    }
}

/*
 * Server-side TLS handler: starts TLS, takes plain and encrypted byte ranges, and hands decrypted
 * data to a receiver.
 */
namespace MelmeTro.core
{
    public interface ISrvTlsHandler
    {
        void StartSSL();
        void SetPlainData(byte[] data, int offset, int length);
        void SetEncryptData(byte[] data, int offset, int length);
        void SetDecryptReceiver(ITlsDecryptReceiver receiver);
    }
}

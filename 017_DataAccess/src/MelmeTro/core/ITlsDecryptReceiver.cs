/*
 * Receives decrypted bytes as len bytes of buf from offset.
 */
namespace MelmeTro.core
{
    public interface ITlsDecryptReceiver
    {
        void Write(byte[] buf, int offset, int len);
    }
}

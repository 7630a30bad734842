namespace DataAccess
{
    /// <summary>
    /// Base of a key stretcher that turns a seed into length bytes (015's ByteTransform).
    /// </summary>
    internal abstract class HmacDigestBase
    {
        public abstract byte[] DeriveKey(byte[] seed, int length);
    }
}

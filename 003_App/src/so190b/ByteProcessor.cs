/*
 * Byte processor that can start empty or preloaded with a byte range, and hands its base a
 * DefaultProcessorState.
 */
namespace so190b
{
    internal sealed class ByteProcessor : ByteProcessorBase
    {
        #region Constructors and including members

        internal ByteProcessor()
        {
        }

        internal ByteProcessor(byte[] data, int offset, int count) : this()
        {
            Append(data, offset, count);
        }

        /// <summary>
        /// Covers the whole array; a null array throws at data.Length before Append runs.
        /// </summary>
        internal ByteProcessor(byte[] data) : this(data, 0, data.Length)
        {
        }

        protected internal override ProcessorState CreateState()
        {
            ProcessorState state = new DefaultProcessorState();
            return state;
        }

        #endregion
    }
}

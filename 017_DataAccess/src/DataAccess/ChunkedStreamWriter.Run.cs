/*
 * Applies the requested mode, then resets the reader's width to zero whether or not applying the
 * mode threw.
 */
namespace DataAccess
{
    internal partial class ChunkedStreamWriter : SocketTransfer
    {
        public void Run(int mode)
        {
            try
            {
                this.ApplyMode(mode);
            }
            finally
            {
                ChunkedStreamWriter writer = this;
                int  width = 0;
                writer.reader.Width = width;
            }
        }
    }
}

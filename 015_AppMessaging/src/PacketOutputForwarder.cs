/*
 * Extends TarArchive so that the data of each processed chunk is appended to an optional output
 * buffer, ignoring the entry's name, size and mode. SetOutput tells the base class, through Q,
 * whether a buffer is attached.
 */
namespace App.Messaging
{
    internal sealed class PacketOutputForwarder : TarArchive
    {
        internal ByteBuffer2 Output;

        public PacketOutputForwarder(object owner, object context) : base(owner, context)
        {
            this.Output = null;
        }

        /// <summary>
        /// Runs the base lb step and then detaches the output buffer.
        /// </summary>
        public void GetSymlinkAction()
        {
            base.lb();
            this.SetOutput(null);
        }

        public void SetOutput(ByteBuffer2 output)
        {
            this.Output = output;
            base.Q(this.Output != null);
        }

        protected internal override void ProcessChunk(byte[] data, string name, long size, int mode)
        {
            if (this.Output != null)
            {
                this.Output.Append(data);
            }
        }
    }
}

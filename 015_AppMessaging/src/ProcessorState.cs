/*
 * Holds a mode number starting at zero, plus a key list and a byte buffer.
 */
namespace App.Messaging
{
    internal sealed class ProcessorState : CloneableBase
    {
        public int Mode;
        public ObjectList Keys = new ObjectList();
        public ByteBuffer2 Buffer = new ByteBuffer2();
        public ProcessorState()
        {
            Mode = (0);
        }
    }
}

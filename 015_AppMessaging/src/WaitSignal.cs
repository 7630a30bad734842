/*
 * Declares the Wait(timeout) and Signal pair that NamedSignal implements.
 */
namespace App.Messaging
{
    internal abstract class WaitSignal
    {
        public abstract void Wait(int timeout);
        public abstract void Signal();

        protected WaitSignal()
        {
        }
    }
}

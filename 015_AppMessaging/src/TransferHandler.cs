/*
 * An abstract IFileSink base whose members are all empty virtual methods, so a subclass overrides
 * only the calls it needs and inherits no-ops for the rest.
 */
namespace App.Messaging
{
    abstract class TransferHandler : IFileSink
    {
        public virtual void WriteHeader(string name, int code, string value)
        {
        }

        public virtual void SetStatus(int status)
        {
        }

        public virtual void SetMessage(int code, string message)
        {
        }

        public virtual void SetDetail(int code, string detail)
        {
        }

        /// <summary>
        /// By default nothing reads the data or flags arrays, so null arrays pass here without
        /// error.
        /// </summary>
        public virtual void WriteBlock(byte[] data, string name, string type, string path, bool[] flags)
        {
        }

        public virtual void Flush(string target)
        {
        }

        public virtual void SetCode(int code)
        {
        }

        /// <summary>
        /// By default index, offset and count are ignored; this base applies no range checks.
        /// </summary>
        public virtual void WriteRange(int index, long offset, int count)
        {
        }
    }

}

/*
 * Supplies an abstract IFileWriter whose methods all do nothing, so a subclass overrides only the
 * calls it handles and inherits silent no-ops for the rest.
 */
using System;

namespace App.Messaging
{
    abstract internal class RecordVisitorBase : IFileWriter
    {
        public virtual void WriteHeader(System.String name, System.Int32 index, System.String value)
        {
        }

        public virtual void WriteRecord(System.String key, System.String value, System.Boolean flag, System.Int64 length, System.String type)
        {
        }

        public virtual void SetStatus(System.Int32 status)
        {
        }

        public virtual void SetMessage(System.Int32 code, System.String message)
        {
        }

        public virtual void SetDetail(System.Int32 code, System.String detail)
        {
        }

        /// <summary>
        /// Ignores the data, the flags and every other argument unless overridden, so a call with
        /// null or empty arrays still returns without effect.
        /// </summary>
        public virtual void WriteBlock(System.Byte[] data, System.String name, System.String type, System.String encoding, System.Boolean[] flags)
        {
        }

        public virtual void Flush(System.String target)
        {
        }

        public virtual void SetCode(System.Int32 code)
        {
        }

        public virtual void WriteRange(System.Int32 index, System.Int64 offset, System.Int32 count, System.Byte[] buffer)
        {
        }

        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected RecordVisitorBase()
        {
        }
    }
}

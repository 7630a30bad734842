/*
 * Exception that carries an integer code, taken from an ErrorWithCode inner exception and written
 * into serialized data under the key "code".
 */
namespace Aggregates {
    using System;
    using System.Security;
    using System.Runtime.Serialization;

    internal class CodedException : System.SystemException {
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("code", code);
        }
        int code = -1;
        public CodedException() {
        }
        /// <summary>
        /// Uses b() as the message and the same error as the inner exception, so the chained
        /// constructor copies its code.
        /// </summary>
        internal CodedException(ErrorWithCode exception) : this(exception.b(), exception) {
        }
        public CodedException(String message, Exception exception) : base(message, exception) {
            // Any other inner exception, or none, leaves the code at -1.
            if (exception is not null && exception is ErrorWithCode) {
                code = ((ErrorWithCode) exception).h();
            }
        }
    }
}

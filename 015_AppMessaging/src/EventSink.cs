/*
 * Turns calls on the EventSourceBase interface into overridable virtual methods, so a receiver
 * subclasses this type and overrides only the events it needs. Each interface member is
 * implemented explicitly and forwards its arguments unchanged to one matching virtual method, and
 * every virtual method is empty by default.
 */
namespace App.Messaging {
    internal abstract class EventSink : EventSourceBase {
        /// <summary>
        /// Does nothing unless overridden, so any event a subclass ignores is silently dropped
        /// rather than failing.
        /// </summary>
        public virtual void OnCodeMessage(int code, string message) {
        }

        public virtual void OnCodeWarning(int code, string warning) {
        }

        public virtual void OnStatusChanged(int status) {
        }

        public virtual void OnNameChanged(string name) {
        }

        public virtual void OnRecordReceived(string first, string second, string third, string fourth) {
        }

        public virtual void OnCodeDetail(int code, string detail) {
        }

        public virtual void OnPairReceived(string key, string value) {
        }

        public virtual void OnTripleReceived(int code, string first, string second) {
        }

        public virtual void OnFlagRecorded(string name, string value, bool flag) {
        }

        public virtual void OnSixFieldRecord(string first, string second, string third, string fourth, string fifth, bool flag) {
        }

        /// <summary>
        /// The byte and bool arrays arrive as the caller's own references; an override that keeps
        /// them shares them with the caller.
        /// </summary>
        public virtual void OnBinaryPayload(byte[] data, string first, string second, string third, bool[] flags) {
        }

        public virtual void OnTextReceived(string text) {
        }

        public virtual void OnCountReceived(int count) {
        }

        public virtual void OnMixedRecord(string first, int number, string second) {
        }

        /// <summary>
        /// The index, offset, length and data arrive exactly as the caller passed them; no check
        /// here ties length to the size of data.
        /// </summary>
        public virtual void OnBlockReceived(int index, long offset, int length, byte[] data) {
        }

        /// <summary>
        /// Explicit implementations can be reached only through an EventSourceBase reference, so
        /// code that holds the concrete type calls the On methods directly.
        /// </summary>
        void EventSourceBase.qo(int code, string message) { OnCodeMessage(code, message); }
        void EventSourceBase.qK(int code, string warning) { OnCodeWarning(code, warning); }
        void EventSourceBase.ml(int status) { OnStatusChanged(status); }
        void EventSourceBase.mX(string name) { OnNameChanged(name); }
        void EventSourceBase.RG(string first, string second, string third, string fourth) { OnRecordReceived(first, second, third, fourth); }
        void EventSourceBase.qh(int code, string detail) { OnCodeDetail(code, detail); }
        void EventSourceBase.qY(string key, string value) { OnPairReceived(key, value); }
        void EventSourceBase.nb(int code, string first, string second) { OnTripleReceived(code, first, second); }
        void EventSourceBase.nS(string name, string value, bool flag) { OnFlagRecorded(name, value, flag); }
        void EventSourceBase.b(string first, string second, string third, string fourth, string fifth, bool flag) { OnSixFieldRecord(first, second, third, fourth, fifth, flag); }
        void EventSourceBase.W(byte[] data, string first, string second, string third, bool[] flags) { OnBinaryPayload(data, first, second, third, flags); }
        void EventSourceBase.mJ(string text) { OnTextReceived(text); }
        void EventSourceBase.mG(int count) { OnCountReceived(count); }
        void EventSourceBase.nW(string first, int number, string second) { OnMixedRecord(first, number, second); }
        void EventSourceBase.Re(int index, long offset, int length, byte[] data) { OnBlockReceived(index, offset, length, data); }
    }
}

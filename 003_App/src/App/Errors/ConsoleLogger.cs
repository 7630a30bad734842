/*
 * Writes each non-null log message as one line to standard output under the LoggerBase.SyncRoot
 * lock; flushing and closing do nothing.
 */
namespace App.Errors {
    internal sealed class ConsoleLogger : LoggerBase {
        public ConsoleLogger(string name, LogSettings settings) : base(name, settings) {
        }

        /// <summary>
        /// The important flag has no effect on console output.
        /// </summary>
        protected internal override void WriteLine(string message, bool important) {
            lock (LoggerBase.SyncRoot) {
                if (message != null) {
                    System.Console.WriteLine(message);
                }
            }
        }

        protected internal override void Flush() {
        }

        protected internal override void Close() {
        }
    }
}

/*
 * Subclass of SymmetricStream using constant 1 that sets flag value 448 right after base
 * construction, and nests a plain holder of logging settings.
 */
namespace DataAccess
{
    internal sealed class LoggedStream : SymmetricStream
    {
        public LoggedStream(object source, object options) : base(source, options, 1) => this.SetFlags(448);
        static LoggedStream() => QueryNormalizer2.RegisterResourceResolver();
        /// <summary>
        /// The internal constructor limits creation to this assembly, and every field starts as
        /// false, zero or null.
        /// </summary>
        internal sealed class LogOptions
        {
            internal bool IsEnabled = default;
            internal bool IsSecure = default;
            internal bool IsReadOnly = default;
            internal bool IsAsync = default;
            internal bool IsVerbose = default;
            internal int Timeout = default;
            internal string HostName = null;
            internal BufferedChannel Options = null;
            internal global::nsoftware.core.ICMSLogger Logger = null;
            internal LogOptions() { }
        }
    }
}

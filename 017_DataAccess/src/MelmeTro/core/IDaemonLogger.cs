namespace MelmeTro.core
{
    /// <summary>
    /// A log sink for the gateway daemons. Levels run from 0, the most severe, upwards.
    /// </summary>
    public interface IDaemonLogger
    {
        void Log(int level, string category, string message);

        /// <summary>
        /// Logs the message together with a dump of data.
        /// </summary>
        void Log(int level, string category, string message, byte[] data);

        public static class LogSeverity
        {
            public const int Error = 0;
        }
    }
}

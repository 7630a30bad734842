using System;

namespace MelmeTro.core
{
    /*
     * Logging interface for core package.
     */
    public interface LogEventHandler {
        /// <summary>
        /// A message or an exception can be logged, each at a verbosity level.
        /// </summary>
        void Log (string message, int verbosity) ;
        void Log (Exception exception, int verbosity) ;
    }
}

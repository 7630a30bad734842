/*
 * Sink that receives each log message together with its verbosity level.
 */
namespace MelmeTro.core
{
    public interface LogSinkEvent {
        void FireMessage (string message, int verbosity) ;


    }
}

/*
 * Gives IERSAEvents empty virtual handlers, so subclasses override only the events they need.
 */
namespace nsoftware.IPWorksEncrypt {
    public abstract class DefaultERSAEvents : IERSAEvents {
        public virtual void FireError(int errorCode, string description) {
        }

        public virtual void FireProgress(long bytesProcessed, int percentProcessed) {
        }
    }

}

/*
 * Abstract base that implements IEElgamalEvents with an empty error callback, so subclasses
 * override only what they need.
 */
namespace nsoftware.IPWorksEncrypt {
public abstract class DefaultEElgamalEvents : IEElgamalEvents
         {
            public virtual void FireError (int errorCode, string description) {}

}
}

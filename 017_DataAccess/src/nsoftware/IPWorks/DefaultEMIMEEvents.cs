using System.Runtime.InteropServices;

namespace nsoftware.IPWorks {
/// <summary>The default implementation of the IEMIMEEvents interface.</summary>
/// <remarks>
/// This class provides default (empty) implementations for all of the methods defined in the IEMIMEEvents interface.
/// Classes that need to implement only a subset of the methods can extend this class and override only the methods
/// of interest.
/// </remarks>
public abstract class DefaultEMIMEEvents : IEMIMEEvents {

    ///<summary>This event is fired when an error occurs.</summary>
    public virtual void FireError(int errorCode, string description) { }

    ///<summary>Fires for every header of a message.</summary>
    public virtual void FireHeader(int partIndex, string field, byte[] value) { }

    ///<summary>Fires with file transfer progress information.</summary>
    public virtual void FireProgress(int percentDone) { }

    /// <summary>
    /// Protected so only subclasses can be built; the class is abstract even though it has no
    /// abstract members, so callers must derive and override the callbacks they need.
    /// </summary>
    protected DefaultEMIMEEvents() { }

    /// <summary>
    /// Auto layout lets the runtime order fields freely, so this struct must never be passed to
    /// native code or relied on for memory layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct EventsHolder {
        internal IEAtomEvents AtomEvents;
    }
}

// class DefaultEMIMEEvents
}

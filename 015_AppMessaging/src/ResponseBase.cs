namespace App.Messaging
{
    /// <summary>
    /// Marks the objects that take an HTTP reply's events; the HTTP component receives them as its
    /// IHttpEventSink.
    /// </summary>
    internal interface ResponseBase
    {
    }
}

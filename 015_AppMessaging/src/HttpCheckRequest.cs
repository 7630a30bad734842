namespace App.Messaging
{
    /// <summary>
    /// The HTTP component the version check sends its request with; it takes no events.
    /// </summary>
    internal class HttpCheckRequest : HttpConnection
    {
        public HttpCheckRequest() : base(null)
        {
        }

        public void Sy(string user)
        {
            SetProxyUser(user);
        }
    }
}

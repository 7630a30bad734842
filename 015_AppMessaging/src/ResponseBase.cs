namespace App.Messaging
{
	/// <summary>
	/// Base of the HTTP event sinks (IHttpResponseSink and the classes that take HTTP events).
	/// </summary>
	internal interface ResponseBase
	{
	}
}

namespace MelmeTro.core
{
	/// <summary>
	/// Occurs when the data source does not support an operation; the connection's metadata layer
	/// falls back or logs it at debug level.
	/// </summary>
	public partial class NotSupportException : MIRORELException
	{
		public NotSupportException(string message) : base(null, message)
		{
		}
	}
}

namespace DataAccess
{
	/// <summary>
	/// A failed native call, by the system error code it returned.
	/// </summary>
	internal sealed class NativeErrorException : System.ComponentModel.Win32Exception
	{
		public NativeErrorException(int error) : base(error)
		{
		}

		/// <summary>
		/// The calling thread's last native error.
		/// </summary>
		public NativeErrorException()
		{
		}
	}
}

using System;

namespace MelmeTro.core
{
	/// <summary>Occurs when an authentication error has been caught.</summary>
	public class AuthException : MIRORELException
	{
		/// <summary>Creates an AuthException with the specified code and message.</summary>
		public AuthException(string code, string message) : base(code, message)
		{
		}

		/// <summary>Creates an AuthException using the specified code and exception.</summary>
		public AuthException(string code, Exception ex) : this(code, Utilities.GetExceptionMessage(ex))
		{
		}
		/// <summary>
		/// The static constructor registers the resource resolver before the first AuthException is
		/// created or any of its static members is used.
		/// </summary>
		static AuthException()
		{
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

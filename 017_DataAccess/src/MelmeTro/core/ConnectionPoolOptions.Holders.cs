namespace MelmeTro.core
{
	internal partial class ConnectionPoolOptions
	{
		/// <summary>
		/// OAuthTokenEncryptor's state: the encrypting transform it makes on first use and
		/// disposes of when it is reset.
		/// </summary>
		internal sealed class TransformHolder
		{
			internal System.Security.Cryptography.ICryptoTransform Encryptor;
		}
	}
}

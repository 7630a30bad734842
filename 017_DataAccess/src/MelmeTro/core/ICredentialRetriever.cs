using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Gets the credentials a credential file keeps: whether a failed call should get a new token,
	/// and the operations that get and refresh them.
	/// </summary>
	public interface ICredentialRetriever
	{
		bool ShouldGetToken(IDataConnection connection);

		MIRORELOperation GetCredentialsOp();

		MIRORELOperation RefreshCredentialsOp();
	}
}

namespace EvdeFen.Sql
{
	/// <summary>
	/// The provider's options extension, which the connection loads by type name and initializes
	/// once it has the connection.
	/// </summary>
	public interface IProviderOptionsExtension
	{
		void Initialize();
	}
}

namespace EvdeFen.Sql
{
	/// <summary>
	/// The provider's data type extension, which the connection loads by type name.
	/// </summary>
	public interface IDataTypeExtension
	{
	}
}

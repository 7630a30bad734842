namespace MelmeTro.core
{
	/// <summary>
	/// The table and view type names a provider reports (its CustomizedTableTypeExtension option).
	/// </summary>
	public interface ITableTypeExtension
	{
		string[] GetTableTypes();

		string[] GetViewTypes();
	}
}

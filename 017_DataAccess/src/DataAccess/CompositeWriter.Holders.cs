namespace DataAccess
{
	internal sealed partial class CompositeWriter
	{
		/// <summary>
		/// The session variables TDSSettings keeps.
		/// </summary>
		internal struct VariableList
		{
			internal MelmeTro.core.TDSVariable[] Variables;
		}
	}
}

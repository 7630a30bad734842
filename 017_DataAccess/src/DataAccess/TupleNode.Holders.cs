namespace DataAccess
{
	internal sealed partial class TupleNode
	{
		/// <summary>
		/// The name/value table SQLGateway and AttributeMapHandler keep their entries in.
		/// </summary>
		internal sealed class TupleContext
		{
			internal MelmeTro.core.j2cs.JavaHashtable table;
		}
	}
}

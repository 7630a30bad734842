namespace MelmeTro.core
{
	internal sealed partial class MetadataSchemaMgr
	{
		/// <summary>
		/// NodeTreeWalker's writers, each acknowledged in turn.
		/// </summary>
		internal sealed class SchemaHolder
		{
			internal DataAccess.IAckReader[] Writers;
		}
	}
}

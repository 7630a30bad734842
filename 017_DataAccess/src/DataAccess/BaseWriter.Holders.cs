namespace DataAccess
{
	/// <summary>
	/// The outer types of a holder; the writer base BaseWriter exists nowhere (its writers are left out, README), and
	/// its column class ColumnInfo2 stands here only as the decoders' type key.
	/// </summary>
	internal partial class BaseWriter
	{
		internal partial class ColumnInfo2
		{
			/// <summary>
			/// The query and behavior DataStatement keeps from its last Bind.
			/// </summary>
			internal sealed class Ⴈ
			{
				internal object Query;
				internal int Behavior;
			}
		}
	}
}

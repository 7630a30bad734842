using EvdeFen.Sql;

namespace MelmeTro.core
{
	public partial class MultipleStatement
	{
		/// <summary>
		/// The join a semi-join rewrite builds and the option it was asked for.
		/// </summary>
		internal struct SemiJoinSettings
		{
			internal JoinType Join;

			internal NormalizationOptions Option;
		}
	}
}

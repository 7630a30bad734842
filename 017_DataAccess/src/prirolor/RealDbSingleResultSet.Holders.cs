namespace prirolor
{
	/// <summary>
	/// A decoder type key and the outer type of a holder the obfuscator moved here.
	/// </summary>
	internal partial class RealDbSingleResultSet
	{
		/// <summary>
		/// What the TLS client's certificate lookup (ChannelSession4.ConditionEvaluator) keeps from
		/// its directory calls: the bind's result code and the entries found, by name. A struct,
		/// as its user never creates it.
		/// </summary>
		internal struct ResultState
		{
			internal int ResultCode;
			internal MelmeTro.core.j2cs.JavaHashtable Entries;
		}
	}
}

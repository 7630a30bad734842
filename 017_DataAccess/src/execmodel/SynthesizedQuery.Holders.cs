namespace execmodel
{
	internal partial class SynthesizedQuery
	{
		/// <summary>
		/// Holds the options a content info element hands to the content it reads (Ⴄ).
		/// </summary>
		internal sealed class QueryState
		{
			internal global::DataAccess.CodecOptions Ⴄ;
		}
	}
}

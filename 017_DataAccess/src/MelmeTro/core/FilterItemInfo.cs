using App.Messaging;

namespace MelmeTro.core
{
	/// <summary>
	/// A metadata name filter: App.Messaging.LikePattern under this part's names. FilterType is the
	/// pattern's kind (1 for an exact name).
	/// </summary>
	internal class FilterItemInfo : LikePattern
	{
		public FilterItemInfo(int filterType, string text, string column) : base(filterType, text, column)
		{
		}

		public int FilterType
		{
			get { return Kind; }
		}

		/// <summary>
		/// The filter for a LIKE pattern on the given field: "%" or none matches anything.
		/// </summary>
		public static FilterItemInfo Create(string pattern, string column)
		{
			LikePattern parsed = Parse(pattern, column);
			return new FilterItemInfo(parsed.Kind, parsed.Text, parsed.Column);
		}
	}
}

/*
 * A mutable bag of query settings with defaults: empty strings except Wildcard "*", IncludeNulls
 * and Enabled true, the other flags false, and Limit -1.
 */
namespace App.Messaging
{
	internal sealed class QueryOptions
	{
		public QueryOptions() {}
		public string Prefix = "";
		public string Table = "";
		public string Wildcard = "*";
		public string Alias = "";
		public string Schema = "";
		public string Filter = "";
		public string Format = "";
		public string Condition = "";
		public string Separator = "";
		public string Order = "";
		public string Hint = "";
		public string Qualifier = "";
		public string Suffix = "";
		public string Description = "";
		/// <summary>
		/// This is the only string left null by default.
		/// </summary>
		public string Source;
		public ObjectList3 Parameters = new ObjectList3();
		public bool IsDistinct = false;
		public bool IncludeNulls = true;
		public bool Enabled = true;
		public bool IsGrouped = false;
		public bool IsSorted = false;
		public int Limit = -1;
		public PropertyMap Cache = new PropertyMap();
	}
}

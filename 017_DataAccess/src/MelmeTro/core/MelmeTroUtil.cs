using DataAccess;

namespace MelmeTro.core
{
	/// <summary>
	/// Item helpers of the metadata contexts.
	/// </summary>
	public static class MelmeTroUtil
	{
		/// <summary>
		/// A new item with no attributes.
		/// </summary>
		public static MIRORELItem GetEmptyItem()
		{
			return new AttributeItem();
		}

		/// <summary>
		/// Attribute names of the items listing schemas, profiles, scripts and files. Each value is
		/// its name.
		/// </summary>
		internal static class Def
		{
			public const string Schema_Name = "Schema_Name";
			public const string SchemaAttr = "SchemaAttr";
			public const string FnameAttr = "FnameAttr";
			public const string TempValInit = "TempValInit";
		}
	}
}

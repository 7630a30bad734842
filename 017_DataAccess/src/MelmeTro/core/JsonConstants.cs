namespace MelmeTro.core
{
	/// <summary>
	/// Kinds of JsonNode, and the extra-info key of a JSON column (a decoder string, not filled
	/// here).
	/// </summary>
	public static class JsonConstants
	{
		public const int NODETYPE_OBJECT = 1;
		public const int NODETYPE_ARRAY = 2;
		public const int NODETYPE_VALUE = 0;

		internal static string ExtraInfoKey;
	}
}

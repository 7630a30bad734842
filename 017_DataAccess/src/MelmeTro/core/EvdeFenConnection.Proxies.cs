namespace MelmeTro.core
{
	public abstract partial class EvdeFenConnection
	{
		internal static int Ⴈ(string[] values, string value)
		{
			return Utilities.IndexOfIgnoreCase(values, value);
		}

		private static bool ႭႷ(FilterItemInfo filter)
		{
			return RequiresClientFilter(filter);
		}
	}
}

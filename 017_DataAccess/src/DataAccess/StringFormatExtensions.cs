namespace DataAccess
{
	/// <summary>The composite formatting MirorelItemReader calls as "{0}.{1}".Fmt(a, b).</summary>
	internal static class StringFormatExtensions
	{
		public static string Fmt(this string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}
}

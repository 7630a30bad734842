/*
 * Finds the position of one string inside another using a chosen StringComparison.
 */
namespace DataAccess
{
	using System;
	
	internal sealed class StringIndexHelper : StreamFormatter
	{
		public StringIndexHelper() : base()
		{
			this.ConfigureWithFlag(23, 4, false);
			this.Depth = 3;
		}

		static StringIndexHelper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static int IndexOfComparison<T0, T1>(T1 container, T0 item, StringComparison stringComparison, char c, short s) where T0 : class where T1 : class
		{
			// Int32.GetHashCode returns the value itself, so this is the IndexOf position, or -1
			// when item is absent.
			return (((string)(object)container).IndexOf((string)(object)item, stringComparison)).GetHashCode();
		}
	}
}

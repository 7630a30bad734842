using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class ExpressionParser
	{
		public ExpressionParser()
		{
		}

		/// <summary>
		/// Static constructor runs once per app domain, before first instance creation or static
		/// member access.
		/// </summary>
		static ExpressionParser()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class SchemaHolder
		{
			internal JavaArrayList<SchemaProxy> Schemas;

			internal SchemaHolder()
			{
			}
		}

		internal static void AbortThread<T0>(T0 thread, int key1, int key2) where T0 : class
		{
			((System.Threading.Thread)(object)thread).Abort();
		}
	}
}

/*
 * Defines a type whose static constructor registers a resolver once, plus a connection holder and
 * a helper that reads a span's hours.
 */
using DataAccess;
namespace MelmeTro.Formatters {
	public class greaterthan : isgreater {
		static greaterthan() {
			QueryNormalizer2.RegisterResourceResolver();
		}

		public greaterthan() {
		}

		internal sealed class ConnectionHolder {
			internal EvdeFen.Sql.IDataConnection Connection;
			internal ConnectionHolder() {
			}
		}

		/// <summary>
		/// Days are dropped, so a span of 1 day 5 hours gives 5, not 29.
		/// </summary>
		internal static int PickTimeSpanUnit(ref System.TimeSpan span, int key1, int key2)
		{
			return span.Hours;
		}
	}
}

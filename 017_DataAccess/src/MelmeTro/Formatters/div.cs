/*
 * Subclass of divide that registers a resource resolver in its static constructor.
 */
using System.Data.SqlClient;
using System.Data.Odbc;

namespace MelmeTro.Formatters
{
	public class div : divide
	{

		public div() : base()
		{
		}

		static div()
		{
			DataAccess.QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

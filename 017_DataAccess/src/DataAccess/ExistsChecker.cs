/*
 * Forwards a string existence check to ExistsExecutor.Apply with two fixed character arguments.
 */
namespace DataAccess
{
	internal sealed class ExistsChecker
	{
		static ExistsChecker()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static int CheckExists(string value)
		{
			return execmodel.ExistsExecutor.Apply<string>(value, '\u032D', '\u0318');
		}
	}
}

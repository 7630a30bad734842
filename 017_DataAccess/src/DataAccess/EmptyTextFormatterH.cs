/*
 * Configures a StreamFormatter with ConfigureWithFlag(30, 4, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterH : StreamFormatter
	{
		public EmptyTextFormatterH()
		{
			this.ConfigureWithFlag(30, 4, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterH()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

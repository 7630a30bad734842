/*
 * Configures a StreamFormatter with ConfigureWithFlag(2, 2, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterA : StreamFormatter
	{
		public EmptyTextFormatterA()
		{
			this.ConfigureWithFlag(2, 2, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterA()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

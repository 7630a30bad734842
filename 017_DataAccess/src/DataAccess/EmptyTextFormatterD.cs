/*
 * Configures a StreamFormatter with ConfigureWithFlag(10, 4, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterD : StreamFormatter
	{
		public EmptyTextFormatterD() : base()
		{
			this.ConfigureWithFlag(10, 4, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterD()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

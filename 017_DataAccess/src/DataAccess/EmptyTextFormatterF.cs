/*
 * Configures a StreamFormatter with ConfigureWithFlag(26, 1, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterF : StreamFormatter
	{
		public EmptyTextFormatterF() : base()
		{
			this.ConfigureWithFlag(26, 1, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterF()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

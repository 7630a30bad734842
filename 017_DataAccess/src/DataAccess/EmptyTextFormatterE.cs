/*
 * Configures a StreamFormatter with ConfigureWithFlag(32, 4, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterE : StreamFormatter
	{
		public EmptyTextFormatterE() : base()
		{
			this.ConfigureWithFlag(32, 4, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterE()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

/*
 * Configures a StreamFormatter with ConfigureWithFlag(9, 6, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterC : StreamFormatter
	{
		public EmptyTextFormatterC() : base()
		{
			this.ConfigureWithFlag(9, 6, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterC()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

/*
 * Configures a StreamFormatter with ConfigureWithFlag(27, 4, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterG : StreamFormatter
	{
		public EmptyTextFormatterG()
		{
			this.ConfigureWithFlag(27, 4, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterG()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

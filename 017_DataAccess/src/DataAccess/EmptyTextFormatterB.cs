/*
 * Configures a StreamFormatter with ConfigureWithFlag(6, 1, false) and Depth 3, after the static
 * resolver registration.
 */
namespace DataAccess
{
	internal sealed class EmptyTextFormatterB : StreamFormatter
	{
		public EmptyTextFormatterB() : base()
		{
			this.ConfigureWithFlag(6, 1, false);
			this.Depth = 3;
		}

		static EmptyTextFormatterB()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

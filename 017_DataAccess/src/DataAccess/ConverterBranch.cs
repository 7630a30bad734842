/*
 * Declares ConverterBranch, a TextBlock subtype whose only added code is a static constructor.
 */
namespace DataAccess
{
	internal sealed class ConverterBranch : TextBlock
	{
		static ConverterBranch()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

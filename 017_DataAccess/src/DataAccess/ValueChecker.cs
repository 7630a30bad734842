/*
 * Its only behaviour is registering the resource resolver when the type is first used.
 */
namespace DataAccess
{
    internal sealed class ValueChecker
    {
        static ValueChecker()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

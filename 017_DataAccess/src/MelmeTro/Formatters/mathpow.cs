/*
 * Derives from pow and calls QueryNormalizer2.RegisterResourceResolver when the type is
 * initialized.
 */
namespace MelmeTro.Formatters
{
    public class mathpow : pow
    {
        public mathpow()
        {
        }

        static mathpow()
        {
            DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

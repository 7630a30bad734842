/*
 * Scalar function returning its first argument unchanged; type code -99 makes the shared Prepare
 * take the result type from that argument's binding.
 */
namespace DataAccess {
    internal sealed class FirstArgumentFunction : ScalarFunctionBase {

        public FirstArgumentFunction(bool serverSide) :
                base(MelmeTro.Formatters.toitalic.Ⴃ(991558003, 'ù', 1), -99, serverSide) {
        }

        public override object Evaluate(object[] args) {
            // Null or empty input yields null.
            if (args == null || args.Length <= 0) {
                return null;
            }
            return args[0];
        }

        static FirstArgumentFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

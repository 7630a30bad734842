/*
 * Scalar function that ignores its arguments and returns a boxed integer 1; it passes type code
 * 11, so Prepare reports that type without inspecting any argument.
 */
namespace DataAccess {
    internal sealed class ConstantOneFunction : ScalarFunctionBase {

        public ConstantOneFunction(bool serverSide) :
                base(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 675251157), 11, serverSide) {
        }

        public override object Evaluate(object[] args) {
            object result = 1;
            return result;
        }

        static ConstantOneFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

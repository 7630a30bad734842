/*
 * Scalar function returning its first argument, or null when none arrive, with type code -99 so
 * Prepare derives the type from that argument.
 */
namespace DataAccess {
    internal sealed class ControlMarginFunction : ScalarFunctionBase {

        public ControlMarginFunction(bool serverSide) :
                base(ReturnValueCommand.DecodeTableEntry(1079446786, 2, 8, 7L), -99, serverSide) {
        }

        public override object Evaluate(object[] args) {
            if (args == null || args.Length <= 0) {
                return null;
            }
            return args[0];
        }

        static ControlMarginFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Generic over Control subtypes, so callers pass derived controls without casting; only
        /// Margin is changed.
        /// </summary>
        internal static void ApplyMargin<T0>(T0 control, System.Windows.Forms.Padding margin, short salt, char key) where T0 : System.Windows.Forms.Control {
            control.Margin = margin;
        }
    }
}

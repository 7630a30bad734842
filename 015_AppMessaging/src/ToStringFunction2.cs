/*
 * Implements TOSTRING, formatting its single argument through the shared converter with an empty
 * string as the default.
 */
namespace App.Messaging
{
    internal class ToStringFunction2 : SqlFunctionBase {
        public ToStringFunction2() : base("TOSTRING", 16, 1, 1) {
        }
        public override object Evaluate(object[] args) {
            CheckArgumentCount(args);
            // A null or empty argument array also yields an empty string.
            if (args == null || args.Length == 0) {
                return "";
            }
            return SqlFunctionBase.Converter.ToStringValue(args[0], "");
        }
    }
}

/*
 * Scalar function that hands back its first argument unchanged. Its base receives type code -99,
 * so the shared Prepare derives the result type from that argument. The nested PrivilegeMap only
 * holds a privilege-to-value hashtable.
 */
namespace DataAccess {
    internal sealed class ArgumentPassThroughFunction : ScalarFunctionBase {

        public ArgumentPassThroughFunction(bool serverSide) :
                base(ReturnValueCommand.DecodeTableEntry(1079446833, 0, 1, 3L), -99, serverSide) {
        }

        public override object Evaluate(object[] args) {
            if (args == null || args.Length <= 0) {
                return null;
            }
            return args[0];
        }

        static ArgumentPassThroughFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class PrivilegeMap {
            internal MelmeTro.core.j2cs.JavaHashtable<MelmeTro.core.Privileges, PrivilegeValue> privileges;
            internal PrivilegeMap() {
            }
        }
    }
}

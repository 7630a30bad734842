/*
 * Scalar function returning a boxed integer 1 for any input, with type code 12 so Prepare skips
 * argument checks, plus standalone helpers for method lookup and certificate indexing.
 */
namespace DataAccess {
    using System;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;

    internal sealed class MethodLookupFunction : ScalarFunctionBase {

        public MethodLookupFunction(bool serverSide) :
                base(ReturnValueCommand.DecodeTableEntry(1079446675, 5, 7, 0L), 12, serverSide) {
        }

        public override object Evaluate(object[] args) {
            object result;
            result = 1;
            return result;
        }

        static MethodLookupFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The name is cast through object to string, so a non-string name throws
        /// InvalidCastException; Type.GetMethod returns null when no public method matches.
        /// </summary>
        internal static MethodInfo FindMethod<T0, T1>(T1 type, T0 name, short salt, int key) where T0 : class where T1 : Type {
            return type.GetMethod((string)(object)name);
        }

        internal static X509Certificate2 GetCertificateAt<T0>(T0 collection, int index, short salt, short key) where T0 : X509Certificate2Collection {
            // Rewrites an entry of the shared SessionConnectorBase table before indexing; Prepare
            // reads other entries of that same table to pick its next states.
            SessionConnectorBase.CharTable[116] = (char)(((uint)SessionConnectorBase.CharTable[116] ^ (uint)MelmeTro.Formatters.fullpath.Codes[78]) & 52u);
            return collection[index];
        }
    }
}

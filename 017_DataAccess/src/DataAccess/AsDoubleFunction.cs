/*
 * Scalar function that converts its first argument to double through DbFunction.Converter, with
 * 0.0 as the fallback; type code -99 lets Prepare derive the type.
 */
namespace DataAccess {
    using System;

    internal sealed class AsDoubleFunction : ScalarFunctionBase {

        public AsDoubleFunction(bool serverSide) :
                base(ResponseParser.DecodeStringFromTable(7, 851967463, '\u009D'), -99, serverSide) {
        }

        public override object Evaluate(object[] args) {
            if (args == null || args.Length <= 0) {
                // Missing arguments give a boxed int 0, not a double.
                return 0;
            }
            return EvdeFen.Functions.DbFunction.Converter.GetValueAsDouble(args[0], 0d);
        }

        static AsDoubleFunction() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

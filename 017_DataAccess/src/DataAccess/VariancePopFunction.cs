/*
 * Defines a sealed aggregate built on AvgAggregate with DummyAggregate.VarP, plus a nested
 * three-array struct and a generic helper that formats two arguments.
 */
using EvdeFen.Functions;
namespace DataAccess {
    internal sealed class VariancePopFunction : AvgAggregate {
    #region Methods
        public VariancePopFunction() : base(DummyAggregate.VarP) { }
        #endregion 

    /// <summary>The Blowfish P-array and two S-boxes EncryptionTransform keeps.</summary>
    internal struct HashState {
        internal uint[] Words;
        internal uint[] Block;
        internal uint[] Digest;
    }

    internal static string FormatMessage<T0, T1, T2>(T2 format, T0 arg0, T1 arg1, char key1, int key2) where T0 : class where T1 : class where T2 : class
    {
        // The format must be a string at runtime, or the cast throws InvalidCastException; a null
        // format passes the cast and string.Format throws ArgumentNullException.
        return string.Format((string)(object)format, arg0, arg1);
    }
    }
}

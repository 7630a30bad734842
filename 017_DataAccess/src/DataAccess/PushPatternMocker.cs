/*
 * Supplies the mocking query straight from a push pattern's pushed statement. It also has two
 * static helpers that forward to string character replacement and a hash block transform.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;
using EvdeFen.Sql;
namespace DataAccess
{
    internal sealed class PushPatternMocker : MockingQueryBase
    {
        private execmodel.PushPattern pattern;
        static PushPatternMocker()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        public PushPatternMocker(execmodel.PushPattern a, EvdeFen.Sql.SqlQueryStatement b, EvdeFen.Sql.IFunctionResolver c): base(b, c)
        {
            pattern = a;
        }
        /// <summary>
        /// The argument is ignored, and the result is null when the pushed statement is not a query
        /// statement.
        /// </summary>
        protected override EvdeFen.Sql.SqlQueryStatement DoCreateMockingQuery(EvdeFen.Sql.SqlQueryStatement a)
        {
            Object pushedStatement = pattern.GetPushedStatement();
            return pushedStatement as EvdeFen.Sql.SqlQueryStatement;
        }
        /// <summary>
        /// The value is cast to string, so a non-string argument throws InvalidCastException.
        /// checkA and checkB do not affect the result.
        /// </summary>
        internal static String ReplaceCharacters<T0>(T0 value, char oldChar, char newChar, short checkA, int checkB)
            where T0: class
        {
            return ((string)(object)value).Replace(oldChar, newChar);
        }
        /// <summary>
        /// Returns the byte count that TransformBlock reports for the given input range.
        /// </summary>
        internal static int TransformHashBlock<T0>(T0 hash, byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, char checkA, int checkB)
            where T0: System.Security.Cryptography.HashAlgorithm
        {
            return hash.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }
    }
}

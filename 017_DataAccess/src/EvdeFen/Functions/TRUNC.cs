/*
 * Evaluates a truncation function over one number and an optional digit count. A null first
 * argument gives null. Otherwise the argument is brought to a decimal from a decimal, string,
 * double, float, long, int or short, and any other type throws. The value is then split into an
 * integer part and a fraction and recombined at the requested precision.
 */
using EvdeFen.Sql;
using System;
namespace EvdeFen.Functions
{
    internal class TRUNC : DbFunction
    {
        public TRUNC() : base(global::DataAccess.DaemonDataSourceFactory.ResolveName(';', 0, 1485121465, typeof(nsoftware.IPWorks.EIMAP)), 7, 1, 2)
        {
        }
        public override object Evaluate(object[] parameters)
        {
            CheckParameters(parameters);
            if (IsNullParameter(parameters[0]))
                return null;
            // With only one parameter the digit count stays 0, which takes the early return below.
            int digits = 0;
            if (parameters.Length > 1)
                digits = Converter.GetValueAsInt(parameters[1], 0);
            // Each accepted type is converted to decimal here, so everything after this chain
            // works on one numeric type.
            decimal value = default;
            if (parameters[0] is decimal)
                value = (decimal)parameters[0];
            else if (parameters[0] is string)
                ROUND.ParseDecimal<string>((string)parameters[0], ref value, 890, 891);
            else if (parameters[0] is double)
                value = new decimal((double)parameters[0]);
            else if (parameters[0] is float)
                value = new decimal((float)parameters[0]);
            else if (parameters[0] is long)
                value = new decimal((long)parameters[0]);
            else if (parameters[0] is int)
                value = new decimal((int)parameters[0]);
            else if (parameters[0] is short)
                value = new decimal((short)parameters[0]);
            else
                throw FunctionExceptions.Exception(global::DataAccess.StringResolver.DecodeString(13L, null, 994154663, 8), FunctionExceptions.LocalizedMessage(global::DataAccess.ResponseParser.DecodeStringFromTable(8, 851942345, 'a'), new object[0]), new object[0]);
            if (global::DataAccess.SslFilterHandler.AreDecimalsEqual(value, new decimal(0), 116, 35))
                return value;
            if (digits == 0)
                return global::DataAccess.DecimalHolder.TruncateDecimal(value, 'δ', 'ϔ');
            decimal integerPart = global::DataAccess.DecimalHolder.TruncateDecimal(value, 'Ƃ', 'Ǣ');
            decimal fraction = global::DataAccess.BulkInsertStatement.SubtractDecimals(value, integerPart, 988, 1001);
            int factor;
            // A positive count keeps the integer part whole and reduces only the fraction, using a
            // factor computed from 10 and the digit count.
            if (digits > 0)
            {
                factor = (int)global::DataAccess.BufferedRecordWriter.CalculateValue(10d, digits, 'ȱ', 525);
                fraction = TDS.Core.DoneProcToken.Divide(global::DataAccess.DecimalHolder.TruncateDecimal(MelmeTro.core.CacheOptions.Multiply(fraction, LOG.ToDecimal(factor, 844, '̽'), 492, 409), 'ɣ', 'ȃ'), LOG.ToDecimal(factor, 583, 'ȶ'), 684, 729);
            }
            else
            {
                // A negative count drops the fraction and cuts the integer part to a multiple of
                // 10^-digits. For example, with digits -2 the factor is 100, and 1234 becomes
                // 12.34, truncated to 12, times 100, giving 1200. decimal.Truncate rounds toward
                // zero, so -1234 gives -1200.
                fraction = new decimal(0);
                factor = (int)Math.Pow(10d, (double)-digits);
                integerPart = decimal.Truncate(integerPart / (decimal)factor) * (decimal)factor;
            }
            return integerPart + fraction;
        }
        /// <summary>
        /// The runtime runs this once, before the type is first used.
        /// </summary>
        static TRUNC()
        {
            global::DataAccess.QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

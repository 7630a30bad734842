/*
 * Nested operation classes of BaseValue compare, add, subtract and convert IValue operands for
 * long, float, double, string, short and int values. Each class reads its operands through
 * GetValue and either unboxes them to its own type or, for right-hand arithmetic operands, parses
 * them from text. Each type exposes one static instance field. The negated subclasses reuse the
 * base logic by passing the operands to the base method in swapped order and, for comparisons,
 * negating the result. The bool-comparison classes reduce the left operand to 0 or 1 and subtract
 * the right operand's bool, also as 0 or 1.
 */
using System;

namespace execmodel
{
    public abstract partial class BaseValue : IValue
    {
        private sealed partial class CastIdentityOperation : IntBoolComparison
        {
            /// <summary>
            /// Returns the same reference it was given, and null stays null; the int argument is
            /// ignored.
            /// </summary>
            public override IValue ConvertValue(IValue a, int b)
            {
                IValue result = a as IValue;
                return result;
            }
        }

        #region bool comparisons

        /// <summary>
        /// Compares a long left operand with a bool right operand by treating any nonzero long as
        /// true.
        /// </summary>
        private class LongEqualityOperation : ComparableOperandBase
        {
            public static LongEqualityOperation LongEqualityInstance = new LongEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                // Unboxing to long needs a boxed long exactly; a boxed int here throws
                // InvalidCastException. Examples: 5 against true gives 1 - 1 = 0, 0 against true
                // gives -1, and 7 against false gives 1, so the result is only ever -1, 0 or 1.
                int aInt = (((long)a.GetValue()) != 0L) ? 1 : 0;
                int bInt = ((bool)b.GetValue()) ? 1 : 0;
                int result = aInt - bInt;
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Only exactly 1L becomes true here, while Compare treats any nonzero value as
                // true, so 5L converts to false.
                object value = new Value((object)(((long)a.GetValue()) == 1L));
                return value as IValue;
            }
        }

        private sealed class NegatedLongEqualityOperation : LongEqualityOperation
        {
            public static NegatedLongEqualityOperation NegatedLongEqualityInstance = new NegatedLongEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                // Because the operands are swapped, base.Compare unboxes b as long and a as bool,
                // so here the left operand must hold a bool and the right a long. Example: a =
                // true, b = 0L gives a base result of 0 - 1 = -1, negated to 1.
                int result = -base.Compare(b, a);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Returns the operand unchanged, without the long-to-bool conversion the base
                // class does.
                object value = a;
                return (IValue)value;
            }
        }

        internal class FloatEqualityOperation : ComparableOperandBase
        {
            public static FloatEqualityOperation FloatEqualityInstance = new FloatEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                // NaN is not equal to 0f, so a NaN left operand counts as true.
                int aInt = (((float)a.GetValue()) != 0f) ? 1 : 0;
                int bInt = ((bool)b.GetValue()) ? 1 : 0;
                int result = aInt - bInt;
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Only exactly 1f becomes true; 0.5f converts to false even though Compare treats
                // it as true.
                object value = new Value((object)(((float)a.GetValue()) == 1f));
                return (IValue)value;
            }
        }

        internal sealed class NegatedFloatEqualityOperation : FloatEqualityOperation
        {
            public static NegatedFloatEqualityOperation NegatedFloatEqualityInstance = new NegatedFloatEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                // Swapping makes b the float operand and a the bool, as in the long variant.
                int result = -base.Compare(b, a);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                IValue constantValue = a as IValue;
                return constantValue;
            }
        }

        internal class DoubleEqualityOperation : ComparableOperandBase
        {
            public static DoubleEqualityOperation DoubleEqualityInstance = new DoubleEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                int result;
                int aInt, bInt;
                // Any nonzero double, NaN included, counts as 1.
                aInt = (((double)a.GetValue()) != 0) ? 1 : 0;
                bInt = ((bool)b.GetValue()) ? 1 : 0;
                result = aInt - bInt;
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Only exactly 1d becomes true.
                object value = new Value((object)(((double)a.GetValue()) == 1d));
                return (IValue)value;
            }
        }

        private sealed class NegatedDoubleEqualityOperation : DoubleEqualityOperation
        {
            public static NegatedDoubleEqualityOperation NegatedDoubleEqualityInstance = new NegatedDoubleEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                // After the swap, b must hold a double and a a bool.
                int result = -base.Compare(b, a);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                object value = a;
                return value as IValue;
            }
        }

        internal class StringEqualityOperation : ComparableOperandBase
        {
            public static StringEqualityOperation StringEqualityInstance = new StringEqualityOperation();

            /// <summary>
            /// Tests a's string case-insensitively against three table-decoded strings; b is used
            /// only when the fallback branch calls base.Subtract. A non-string value in a throws
            /// InvalidCastException on the cast.
            /// </summary>
            private bool MatchesKeyword(IValue a, IValue b)
            {
                string value = (string)a.GetValue();

                bool result = MelmeTro.core.Utilities.EqualsIgnoreCase__(value, DataAccess.ReturnValueCommand.DecodeTableEntry(1079452913, 14, 8, 5L))
                    || MelmeTro.core.Utilities.EqualsIgnoreCase__(value, DataAccess.StringResolver.DecodeString(1L, null, 994161729, 4))
                    || MelmeTro.core.Utilities.EqualsIgnoreCase__(value, DataAccess.ResponseParser.DecodeStringFromTable(5, 851953108, '\u009B'));

                // Only when none of the first three strings matched is a second set of three
                // checked.
                if (!result)
                {
                    bool unsupported = MelmeTro.core.Utilities.EqualsIgnoreCase__(value, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EvdeFenConnectionLogEvent), 0, 1094166851))
                        || MelmeTro.core.Utilities.EqualsIgnoreCase__(value, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\t', 278968155))
                        || MelmeTro.core.Utilities.EqualsIgnoreCase__(value, MelmeTro.core.ConnectionOption.DecodeString(5, 1116023732, 4));

                    if (unsupported)
                    {
                        // The result of Subtract is discarded, and the method still returns false
                        // on this path.
                        base.Subtract(a, b);
                    }
                }

                return result;
            }

            public override int Compare(IValue a, IValue b)
            {
                // The match result is recorded on a through FixConstant before the comparison, so
                // a is changed even when the caller only compares.
                bool match = MatchesKeyword(a, b);
                a.FixConstant(match);

                int aInt = match ? 1 : 0;
                // The right operand must hold a bool; match against true gives 0, and no match
                // against true gives -1.
                int bInt = ((bool)b.GetValue()) ? 1 : 0;
                int result = aInt - bInt;
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Passes a as both operands, so the fallback Subtract call sees the same value
                // twice.
                object value = new Value((object)MatchesKeyword(a, a));
                return (IValue)value;
            }
        }

        private sealed class NegatedStringEqualityOperation : StringEqualityOperation
        {
            public static NegatedStringEqualityOperation NegatedStringEqualityInstance = new NegatedStringEqualityOperation();

            public override int Compare(IValue a, IValue b)
            {
                // After the swap, b must hold the string and a the bool, and FixConstant is
                // applied to b.
                int result = -base.Compare(b, a);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                object value = a;
                return (IValue)value;
            }
        }

        #endregion

        #region arithmetic

        internal class ShortArithmeticOperation : ArithmeticOperandBase
        {
            public static ShortArithmeticOperation ShortArithmeticInstance = new ShortArithmeticOperation();

            /// <summary>
            /// A short minus a short is computed as int, so -32768 minus 32767 gives -65535 without
            /// wrapping.
            /// </summary>
            private int ComputeShortDifference(IValue a, IValue b)
            {
                int result = (short)a.GetValue() - ConvertToShort(b);
                return result;
            }

            /// <summary>
            /// The operand is turned into text and parsed rather than unboxed, and the parsed short
            /// is written back onto it through FixConstant. Any failure is replaced by a new
            /// Exception whose message joins decoded text, the raw value and the original
            /// exception's message.
            /// </summary>
            protected short ConvertToShort(IValue a)
            {
                try
                {
                    short result = MelmeTro.core.ProviderOptionsExtension.ParseShort<string>(DataAccess.ObjectHelper.ToText<object>(a.GetValue(), 1006, 'ϙ'), 'ǯ', 464);
                    a.FixConstant(result);
                    return result;
                }
                catch (Exception ex)
                {
                    throw new Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.TlsSocketWriter), 4, 1094182285)
                        + a.GetValue()
                        + MelmeTro.Formatters.toitalic.Ⴃ(991531524, 'k', 2)
                        + prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, 'İ', 313));
                }
            }

            public override object Add(IValue a, IValue b)
            {
                // The left operand must be a boxed short; the sum is returned as a boxed int, not
                // a short.
                object result = (short)a.GetValue() + ConvertToShort(b);
                return result;
            }

            public override object Subtract(IValue a, IValue b)
            {
                object result = ComputeShortDifference(a, b);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                object value = a;
                return (IValue)value;
            }

            public override int Compare(IValue a, IValue b)
            {
                // Returns the raw difference rather than -1, 0 or 1, so only the sign is
                // meaningful: 5 against 3 gives 2.
                int result = ComputeShortDifference(a, b);
                return result;
            }
        }

        internal class IntArithmeticOperation : ArithmeticOperandBase
        {
            public static IntArithmeticOperation IntArithmeticInstance = new IntArithmeticOperation();

            private int ComputeIntDifference(IValue a, IValue b)
            {
                // In an unchecked context this can wrap: int.MinValue minus 1 gives int.MaxValue.
                // That is why Compare tests the values directly instead of using this difference.
                int result = (int)a.GetValue() - ConvertToInt(b);
                return result;
            }

            protected int ConvertToInt(IValue a)
            {
                try
                {
                    int result = ExistsExecutor.ParseOrLength<string>(DataAccess.ObjectHelper.ToText<object>(a.GetValue(), 762, 'ˍ'), 'Ë', 'þ');
                    a.FixConstant(result);
                    return result;
                }
                catch (Exception ex)
                {
                    throw new Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CRSBEngine), 3, 1094182282)
                        + a.GetValue()
                        + MelmeTro.Formatters.toitalic.Ⴃ(991531626, 'h', 8)
                        + prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, '̗', 798));
                }
            }

            public override object Add(IValue a, IValue b)
            {
                object result = (int)a.GetValue() + ConvertToInt(b);
                return result;
            }

            public override object Subtract(IValue a, IValue b)
            {
                object result = ComputeIntDifference(a, b);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                object value = a;
                return (IValue)value;
            }

            public override int Compare(IValue a, IValue b)
            {
                int aInt = (int)a.GetValue();
                // Parsing b also calls FixConstant on it, so a comparison rewrites the right
                // operand.
                int bInt = ConvertToInt(b);

                if (aInt == bInt)
                {
                    return 0;
                }

                // Yields exactly -1, 0 or 1, unlike the short variant.
                return aInt > bInt ? 1 : -1;
            }
        }

        internal sealed class NegatedShortArithmeticOperation : ShortArithmeticOperation
        {
            public static NegatedShortArithmeticOperation NegatedShortArithmeticInstance = new NegatedShortArithmeticOperation();

            public override object Add(IValue a, IValue b)
            {
                // The sum is the same as the base result, but now b must be the boxed short and a
                // is the operand that gets parsed.
                object result = base.Add(b, a);
                return result;
            }

            public override object Subtract(IValue a, IValue b)
            {
                // Computes -(b - a) through base.Compare, which equals a - b. Example: a parsing
                // to 10, b = (short)3 gives 3 - 10 = -7, negated to 7.
                object result = -base.Compare(b, a);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Parses a, which also calls FixConstant on it, and wraps the short in a new
                // Value.
                object value = new Value((object)ConvertToShort(a));
                return value as IValue;
            }

            public override int Compare(IValue a, IValue b)
            {
                // After the swap, b must be a boxed short and a is parsed.
                int result = -base.Compare(b, a);
                return result;
            }
        }

        internal sealed class NegatedIntArithmeticOperation : IntArithmeticOperation
        {
            public static NegatedIntArithmeticOperation NegatedIntArithmeticInstance = new NegatedIntArithmeticOperation();

            public override object Add(IValue a, IValue b)
            {
                object result = base.Add(b, a);
                return result;
            }

            public override object Subtract(IValue a, IValue b)
            {
                // The int base Compare yields only -1, 0 or 1, so this Subtract returns a sign,
                // not a difference. Example: a = 10, b = 3 gives base.Compare(3, 10) = -1, negated
                // to 1.
                object result = -base.Compare(b, a);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Parses a to int, calling FixConstant on it, and wraps the result in a new Value.
                object value = new Value((object)ConvertToInt(a));
                return (IValue)value;
            }

            public override int Compare(IValue a, IValue b)
            {
                // After the swap, b must be a boxed int and a is parsed.
                int result = -base.Compare(b, a);
                return result;
            }
        }

        internal partial class LongArithmeticOperation : ArithmeticOperandBase
        {
            private long ComputeLongDifference(IValue a, IValue b)
            {
                // In an unchecked context long subtraction wraps on overflow, as with the int
                // variant.
                long result = (long)a.GetValue() - ConvertToLong(b);
                return result;
            }

            protected long ConvertToLong(IValue a)
            {
                try
                {
                    // As with the short and int variants, the operand is parsed from its text and
                    // the result is written back through FixConstant. Failures are rethrown with
                    // the raw value and the original message.
                    long result = DataAccess.LongParseTask.ParseLong<string>(DataAccess.ObjectHelper.ToText<object>(a.GetValue(), 998, 'ϑ'), 949, 923);
                    a.FixConstant(result);
                    return result;
                }
                catch (Exception ex)
                {
                    throw new Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.ListItemWriter), 0, 1094182281)
                        + a.GetValue()
                        + MelmeTro.Formatters.toitalic.Ⴃ(991531394, 'µ', 8)
                        + prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, 'Ό', 901));
                }
            }

            public override object Add(IValue a, IValue b)
            {
                // The left operand must be a boxed long, and the sum is returned as a boxed long.
                object result = (long)a.GetValue() + ConvertToLong(b);
                return result;
            }

            public override object Subtract(IValue a, IValue b)
            {
                object result = ComputeLongDifference(a, b);
                return result;
            }

            public override IValue ConvertValue(IValue a, int b)
            {
                // Returns the operand unchanged; the int argument is ignored.
                object value = a;
                return value as IValue;
            }
        }

        #endregion
    }
}

/*
 * Implements arithmetic and comparison between a byte and one other numeric type for the value
 * model. Each nested ArithmeticOperandBase subclass reads the first operand as a byte and the
 * second as one fixed type: byte, short, int, long, float, double, or any object parsed as text.
 * The decimal class reverses this, reading the decimal first and the byte second. Results are
 * boxed in whatever type C# numeric promotion produces, and Compare reports order by its sign. The
 * Negated variants swap the operands and delegate to their base, negating subtraction and
 * comparison, so one base implementation also serves the mirrored operand order.
 */
using System;
using System.Globalization;
using MelmeTro.core;
using EvdeFen.Sql;
using prirolor;

namespace execmodel
{
    public abstract partial class BaseValue : IValue
    {
        internal sealed partial class ByteOperand : ArithmeticOperandBase
        {
            /// <summary>
            /// Both bytes are promoted to int, so the difference lies between -255 and 255 and
            /// cannot wrap. For example, 3 - 10 gives -7.
            /// </summary>
            private int SubtractBytes(IValue op1, IValue op2)
            {
                return (byte)op1.GetValue() - (byte)op2.GetValue();
            }

            /// <summary>
            /// The sum is a boxed int, not a byte, so 200 + 100 yields 300 rather than wrapping.
            /// </summary>
            public override object Add(IValue op1, IValue op2)
            {
                object v = (byte)op1.GetValue() + (byte)op2.GetValue();
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractBytes(op1, op2);
                return v;
            }

            /// <summary>
            /// The ordering is the sign of the raw difference, so callers must test the sign, not
            /// equality with -1 or 1. Comparing 3 with 10 returns -7.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                int v = SubtractBytes(op1, op2);
                return v;
            }

            /// <summary>
            /// Both sides are already bytes, so the incoming value is handed back unchanged rather
            /// than wrapped in a new Value.
            /// </summary>
            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return (IValue)v2;
            }

            /// <summary>
            /// The resolver registration always happens before Instance is assigned, and the C#
            /// runtime runs this once per type before the type is first used.
            /// </summary>
            static ByteOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new ByteOperand();
            }
        }

        /// <summary>
        /// The first operand is read as a byte and the second as a short, so the arithmetic results
        /// are boxed ints.
        /// </summary>
        internal class ShortOperand2 : ArithmeticOperandBase
        {
            public static ShortOperand2 Instance;

            /// <summary>
            /// A byte minus a short always fits in int, with results ranging from 0 - 32767 =
            /// -32767 up to 255 - (-32768) = 33023.
            /// </summary>
            private int SubtractShortBytes(IValue op1, IValue op2)
            {
                return (byte)op1.GetValue() - (short)op2.GetValue();
            }

            public override object Add(IValue op1, IValue op2)
            {
                object v = (byte)op1.GetValue() + (short)op2.GetValue();
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractShortBytes(op1, op2);
                return v;
            }

            /// <summary>
            /// Like ByteOperand, this returns the raw signed difference rather than a normalized
            /// -1, 0 or 1.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                int v = SubtractShortBytes(op1, op2);
                return v;
            }

            /// <summary>
            /// Widens the byte held in v to a short inside a new Value. For example, byte 5 becomes
            /// short 5.
            /// </summary>
            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = new Value((object)(short)((byte)v.GetValue()));
                return (IValue)v2;
            }

            static ShortOperand2()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new ShortOperand2();
            }
        }

        internal class IntOperand2 : ArithmeticOperandBase
        {
            public static IntOperand2 Instance;

            /// <summary>
            /// The byte is promoted to int before the subtraction, so the result is an int.
            /// </summary>
            private int SubtractInt(IValue op1, IValue op2)
            {
                return (byte)op1.GetValue() - (int)op2.GetValue();
            }

            public override object Add(IValue op1, IValue op2)
            {
                object v = (byte)op1.GetValue() + (int)op2.GetValue();
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractInt(op1, op2);
                return v;
            }

            /// <summary>
            /// Uses explicit branches, so the result is strictly -1, 0 or 1, unlike the byte and
            /// short classes, which return the raw difference.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                int x = (byte)op1.GetValue();
                int y = (int)op2.GetValue();
                int v;
                if (x == y) v = 0;
                else if (x > y) v = 1;
                else v = -1;
                return v;
            }

            /// <summary>
            /// Wraps the byte as an int in a new Value, so it can later be treated as an int
            /// operand.
            /// </summary>
            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = new Value((object)(int)((byte)v.GetValue()));
                return v2 as IValue;
            }

            static IntOperand2()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new IntOperand2();
            }
        }

        private class LongOperand2 : ArithmeticOperandBase
        {
            public static LongOperand2 Instance;

            /// <summary>
            /// The byte is promoted to long, so the difference is computed and returned in 64-bit
            /// arithmetic.
            /// </summary>
            private long SubtractLong(IValue op1, IValue op2)
            {
                return (byte)op1.GetValue() - (long)op2.GetValue();
            }

            public override object Add(IValue op1, IValue op2)
            {
                // The boxed result is a long, which NegatedLongOperand relies on when it unboxes
                // it.
                object v = (byte)op1.GetValue() + (long)op2.GetValue();
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractLong(op1, op2);
                return v;
            }

            /// <summary>
            /// Both sides are held as long before comparing, and the result is normalized to -1, 0
            /// or 1.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                long x = (byte)op1.GetValue();
                long y = (long)op2.GetValue();
                int v;
                if (x == y) v = 0;
                else if (x > y) v = 1;
                else v = -1;
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                // Stores the byte as a long in a new Value, for example byte 200 becomes 200L.
                object v2 = new Value((object)(long)((byte)v.GetValue()));
                return v2 as IValue;
            }

            static LongOperand2()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new LongOperand2();
            }
        }

        internal class FloatOperand2 : ArithmeticOperandBase
        {
            public static FloatOperand2 Instance;

            private float SubtractFloat(IValue op1, IValue op2)
            {
                // The byte converts exactly to float, and the subtraction uses float arithmetic,
                // returning a float.
                return (byte)op1.GetValue() - (float)op2.GetValue();
            }

            public override object Add(IValue op1, IValue op2)
            {
                object v = (byte)op1.GetValue() + (float)op2.GetValue();
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractFloat(op1, op2);
                return v;
            }

            /// <summary>
            /// If either operand is NaN, both the equality and greater-than tests are false, so the
            /// result is -1.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                float x = (byte)op1.GetValue();
                float y = (float)op2.GetValue();
                int v;
                if (x == y) v = 0;
                else if (x > y) v = 1;
                else v = -1;
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                // Stores the byte as a float in a new Value.
                object v2 = new Value((object)(float)((byte)v.GetValue()));
                return v2 as IValue;
            }

            static FloatOperand2()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new FloatOperand2();
            }
        }

        internal class DoubleOperand2 : ArithmeticOperandBase
        {
            public static DoubleOperand2 Instance;

            private double SubtractDouble(IValue op1, IValue op2)
            {
                // Computed in double arithmetic, and the byte converts exactly to double.
                return (byte)op1.GetValue() - (double)op2.GetValue();
            }

            public override object Add(IValue op1, IValue op2)
            {
                object v = (byte)op1.GetValue() + (double)op2.GetValue();
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractDouble(op1, op2);
                return v;
            }

            /// <summary>
            /// As with float, a NaN on either side makes the comparison return -1.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                double x = (byte)op1.GetValue();
                double y = (double)op2.GetValue();
                int v;
                if (x == y) v = 0;
                else if (x > y) v = 1;
                else v = -1;
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                // Stores the byte as a double in a new Value.
                object v2 = new Value((object)(double)((byte)v.GetValue()));
                return (IValue)v2;
            }

            static DoubleOperand2()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new DoubleOperand2();
            }
        }

        /// <summary>
        /// Expects the short first and the byte second. Each operation swaps its arguments before
        /// calling ShortOperand2, which always reads its first argument as the byte.
        /// </summary>
        internal sealed class NegatedShortOperand : ShortOperand2
        {
            /// <summary>
            /// The new modifier hides the base field, so ShortOperand2.Instance and
            /// NegatedShortOperand.Instance are separate singletons.
            /// </summary>
            public static new NegatedShortOperand Instance;

            /// <summary>
            /// Addition commutes, so swapping only decides which argument is read as the byte, and
            /// the sum is unchanged.
            /// </summary>
            public override object Add(IValue op1, IValue op2)
            {
                object v = base.Add(op2, op1);
                return v;
            }

            /// <summary>
            /// With op1 as short 300 and op2 as byte 5, the base computes 5 - 300 = -295, which is
            /// negated to 295, equal to 300 - 5.
            /// </summary>
            public override object Subtract(IValue op1, IValue op2)
            {
                // The unboxing cast to int holds because ShortOperand2.Subtract boxes an int.
                int v = (int)base.Subtract(op2, op1);
                object v2 = -v;
                return v2;
            }

            /// <summary>
            /// The base compares the byte against the short, and negating it gives op1's order. For
            /// short 300 against byte 5, the base returns -295, and this returns 295.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                int v = -base.Compare(op2, op1);
                return v;
            }

            /// <summary>
            /// Returns the value unchanged, with no widening, unlike ShortOperand2.ConvertValue.
            /// </summary>
            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return v2 as IValue;
            }

            static NegatedShortOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new NegatedShortOperand();
            }
        }

        private sealed class NegatedIntOperand : IntOperand2
        {
            public static new NegatedIntOperand Instance;

            /// <summary>
            /// Swaps the arguments so that the base reads op2 as the byte and op1 as the int.
            /// </summary>
            public override object Add(IValue op1, IValue op2)
            {
                object v = base.Add(op2, op1);
                return v;
            }

            /// <summary>
            /// With op1 as int 10 and op2 as byte 4, the base gives 4 - 10 = -6, which is negated
            /// to 6.
            /// </summary>
            public override object Subtract(IValue op1, IValue op2)
            {
                object v = -(int)base.Subtract(op2, op1);
                return v;
            }

            /// <summary>
            /// The base returns -1, 0 or 1, so this also returns only those values, with the sign
            /// flipped.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                int v = -base.Compare(op2, op1);
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return v2 as IValue;
            }

            static NegatedIntOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new NegatedIntOperand();
            }
        }

        private sealed class NegatedLongOperand : LongOperand2
        {
            public static new NegatedLongOperand Instance;

            public override object Add(IValue op1, IValue op2)
            {
                object v = base.Add(op2, op1);
                return v;
            }

            /// <summary>
            /// Unboxing as long matches the boxed long returned by LongOperand2.Subtract.
            /// </summary>
            public override object Subtract(IValue op1, IValue op2)
            {
                object v = -(long)base.Subtract(op2, op1);
                return v;
            }

            public override int Compare(IValue op1, IValue op2)
            {
                int v = -base.Compare(op2, op1);
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return (IValue)v2;
            }

            static NegatedLongOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new NegatedLongOperand();
            }
        }

        internal sealed class NegatedFloatOperand : FloatOperand2
        {
            public static new NegatedFloatOperand Instance;

            public override object Add(IValue op1, IValue op2)
            {
                object v = base.Add(op2, op1);
                return v;
            }

            /// <summary>
            /// The base returns a boxed float, which is unboxed and negated to give op1 - op2.
            /// </summary>
            public override object Subtract(IValue op1, IValue op2)
            {
                object v = -((float)base.Subtract(op2, op1));
                return v;
            }

            public override int Compare(IValue op1, IValue op2)
            {
                int v = -base.Compare(op2, op1);
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return v2 as IValue;
            }

            static NegatedFloatOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new NegatedFloatOperand();
            }
        }

        internal sealed class NegatedDoubleOperand : DoubleOperand2
        {
            public static new NegatedDoubleOperand Instance;

            public override object Add(IValue op1, IValue op2)
            {
                object v = base.Add(op2, op1);
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                // With op1 as double 2.5 and op2 as byte 1, the base gives 1 - 2.5 = -1.5, and the
                // result is 1.5.
                double v = (double)base.Subtract(op2, op1);
                object v2 = -v;
                return v2;
            }

            public override int Compare(IValue op1, IValue op2)
            {
                int v = -base.Compare(op2, op1);
                return v;
            }

            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return v2 as IValue;
            }

            static NegatedDoubleOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new NegatedDoubleOperand();
            }
        }

        /// <summary>
        /// Reverses the operand order used elsewhere in this file: op1 must hold a decimal and op2
        /// a byte.
        /// </summary>
        private class DecimalOperand2 : DecimalCompareBase
        {
            /// <summary>
            /// Hides the Instance declared higher in the hierarchy, so this class keeps its own
            /// singleton.
            /// </summary>
            public static new DecimalOperand2 Instance;

            public override object Add(IValue op1, IValue op2)
            {
                // The byte goes through the int constructor of decimal, which is exact, so decimal
                // 2.5 plus byte 7 gives 9.5.
                object v = (decimal)op1.GetValue() + new decimal((int)(byte)op2.GetValue());
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = (decimal)op1.GetValue() - new decimal((int)(byte)op2.GetValue());
                return v;
            }

            /// <summary>
            /// Returns v unchanged, so the byte is converted to decimal only within each operation.
            /// </summary>
            public override IValue ConvertValue(IValue v, int size)
            {
                object v2 = v;
                return (IValue)v2;
            }

            /// <summary>
            /// decimal.CompareTo reports order by sign, with 0 for numerically equal values such as
            /// 7.0 and byte 7.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                decimal x = (decimal)op1.GetValue();
                decimal y = new decimal((int)(byte)op2.GetValue());
                int v = x.CompareTo(y);
                return v;
            }

            static DecimalOperand2()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new DecimalOperand2();
            }
        }

        /// <summary>
        /// Expects the byte first and the decimal second, swapping both before delegating so
        /// DecimalOperand2 sees the decimal first.
        /// </summary>
        private sealed class NegatedDecimalOperand : DecimalOperand2
        {
            public static new NegatedDecimalOperand Instance;

            public override object Add(IValue op1, IValue op2)
            {
                object v = base.Add(op2, op1);
                return v;
            }

            /// <summary>
            /// With op1 as byte 7 and op2 as decimal 2.5, the base computes 2.5 - 7 = -4.5, which
            /// is negated to 4.5, equal to 7 - 2.5.
            /// </summary>
            public override object Subtract(IValue op1, IValue op2)
            {
                object v = -(decimal)base.Subtract(op2, op1);
                return v;
            }

            /// <summary>
            /// Unlike the other Negated classes, this widens the byte in v into a decimal Value.
            /// </summary>
            public override IValue ConvertValue(IValue v, int size)
            {
                decimal d = new decimal((int)(byte)v.GetValue());
                object v2 = new Value((object)d);
                return v2 as IValue;
            }

            /// <summary>
            /// For byte 7 against decimal 2.5, the base compares 2.5 with 7 and returns a negative
            /// value, which the negation makes positive.
            /// </summary>
            public override int Compare(IValue op1, IValue op2)
            {
                int v = -base.Compare(op2, op1);
                return v;
            }

            static NegatedDecimalOperand()
            {
                DataAccess.QueryNormalizer2.RegisterResourceResolver();
                Instance = new NegatedDecimalOperand();
            }
        }

        internal partial class ObjectOperand : ArithmeticOperandBase
        {
            /// <summary>
            /// Reads op1 as a byte and turns op2, of any runtime type, into a byte by parsing its
            /// text.
            /// </summary>
            public static ObjectOperand Instance;

            /// <summary>
            /// Both sides become bytes promoted to int, so the difference lies in -255 to 255.
            /// </summary>
            private int SubtractObject(IValue op1, IValue op2)
            {
                return (byte)op1.GetValue() - ToByte(op2);
            }

            /// <summary>
            /// Succeeds only when op2's text is a whole number from 0 to 255. For example, "42"
            /// gives 42, while "300" or "4.5" makes byte.Parse throw, and that error is rethrown
            /// wrapped.
            /// </summary>
            protected byte ToByte(IValue a)
            {
                byte v;
                try
                {
                    // NumberStyles.Integer allows surrounding whitespace and a leading sign, so "
                    // 7 " parses. Both the conversion and the parse use the current culture.
                    v = byte.Parse(Convert.ToString(a.GetValue()), NumberStyles.Integer);
                    // FixConstant receives the parsed byte only after parsing succeeds, so a
                    // failed parse never reaches it.
                    a.FixConstant((object)v);
                }
                catch (Exception e)
                {
                    // Rethrows as a plain Exception whose message is a cached string followed by
                    // the original exception's text, without setting it as the inner exception.
                    throw new Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(XmlFlattenNodeList), 8, 1094182472) + Convert.ToString(e));
                }
                return v;
            }

            public override object Add(IValue op1, IValue op2)
            {
                // Both operands are bytes promoted to int, so the boxed sum can exceed 255.
                object v = (byte)op1.GetValue() + ToByte(op2);
                return v;
            }

            public override object Subtract(IValue op1, IValue op2)
            {
                object v = SubtractObject(op1, op2);
                return v;
            }
        }
    }
}

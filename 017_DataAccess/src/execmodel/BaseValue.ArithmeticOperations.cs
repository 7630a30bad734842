/*
 * Nested operand handlers for BaseValue arithmetic, each pairing a left and a right operand type
 * and supplying Add, Subtract, Compare and ConvertValue, with one shared static instance per
 * handler. The left operand is always unboxed by a direct cast. The float and double handlers
 * instead coerce the other operand by rendering it as text and parsing it, then hand the parsed
 * number back through FixConstant. The Negated handlers serve the reversed operand order: they
 * swap a and b before calling the base, and negate Subtract and Compare so the result still reads
 * as a against b.
 */
using System;
using DataAccess;

namespace execmodel
{
	public abstract partial class BaseValue : IValue
	{
		internal partial class LongArithmeticOperation : ArithmeticOperandBase
		{
			public override int Compare(IValue a, IValue b)
			{
				// The cast unboxes, so a must hold a boxed long; any other boxed type throws
				// InvalidCastException.
				long num = (long)a.GetValue();
				long num2 = ConvertToLong(b);
				if (num == num2)
				{
					return 0;
				}
				// Returns -1, 0 or 1, for example 5 against 3 gives 1.
				return (num > num2) ? 1 : -1;
			}
		}

		private sealed class NegatedLongOperations : LongArithmeticOperation
		{
			public static NegatedLongOperations Instance84 = new NegatedLongOperations();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				return -(long)base.Subtract(b, a);
			}

			/// <summary>
			/// The int argument is ignored; the operand is rebuilt as a long Value.
			/// </summary>
			public override IValue ConvertValue(IValue a, int b)
			{
				return new Value((object)ConvertToLong(a));
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}
		}

		internal class FloatOperations : ArithmeticOperandBase
		{
			public static FloatOperations Instance = new FloatOperations();

			private float FloatSubtract(IValue a, IValue b)
			{
				float result = (float)a.GetValue() - ToFloat(b);
				return result;
			}

			protected float ToFloat(IValue a)
			{
				float result;
				try
				{
					// Going through text lets any value whose string form parses as a float be
					// used, not only boxed floats. FixConstant runs only after the parse succeeds.
					result = ConnectionSettings6.ParseFloat<string>(ObjectHelper.ToText<object>(a.GetValue(), 790, '\u0321'), 732, 696);
					a.FixConstant(result);
				}
				catch (Exception ex)
				{
					// Parse failures are rethrown as a plain Exception whose message joins a
					// decoded prefix, the offending value, a separator and the original message.
					// Only the message text of the first exception is carried over.
					throw new Exception(string.Concat(new object[4]
					{
						TDS.Core.TDS_Token.DecodeCachedString(typeof(PrivilegeDescriptor), 8, 1094182273),
						a.GetValue(),
						MelmeTro.Formatters.toitalic.Ⴃ(991531423, 'D', 7),
						prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, '\u0301', 840)
					}));
				}
				return result;
			}

			public override object Add(IValue a, IValue b)
			{
				return (float)a.GetValue() + ToFloat(b);
			}

			public override object Subtract(IValue a, IValue b)
			{
				return FloatSubtract(a, b);
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				// The left operand is already a float, so it is returned unchanged and the int
				// argument is ignored.
				return a;
			}

			public override int Compare(IValue a, IValue b)
			{
				float num = (float)a.GetValue();
				float num2 = ToFloat(b);
				// Equality is exact. Because NaN fails both == and >, a NaN on either side yields
				// -1.
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : -1;
			}
		}

		internal sealed class NegatedFloatOperations : FloatOperations
		{
			/// <summary>
			/// The new modifier hides FloatOperations.Instance, so the two classes keep separate
			/// singletons.
			/// </summary>
			public new static NegatedFloatOperations Instance = new NegatedFloatOperations();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// Here b is the float and a is parsed. With a = "2" and b = 5f the base gives 5 -
				// 2 = 3, which is negated to -3, that is, a - b.
				return -(float)base.Subtract(b, a);
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				// Unlike FloatOperations, the operand is parsed from text because in this order it
				// is the non-float side.
				return new Value((object)ToFloat(a));
			}

			public override int Compare(IValue a, IValue b)
			{
				// With a = "7" and b = 2f the base compares 2 with 7, giving -1, which is negated
				// to 1, so a is reported as greater.
				int result = -base.Compare(b, a);
				return result;
			}
		}

		internal class DoubleOperations : ArithmeticOperandBase
		{
			public static DoubleOperations Instance = new DoubleOperations();

			private double DoubleSubtract(IValue a, IValue b)
			{
				double result = (double)a.GetValue() - ToDouble(b);
				return result;
			}

			protected double ToDouble(IValue a)
			{
				double result;
				try
				{
					// This is the same text-then-parse coercion as ToFloat, but to double.
					result = ConnectionProxy.ParseNumber<string>(ObjectHelper.ToText<object>(a.GetValue(), 78, 'y'), '\u0366', '\u0304');
					a.FixConstant(result);
				}
				catch (Exception ex)
				{
					// The failure message is built the same way as in ToFloat.
					throw new Exception(string.Concat(new object[4]
					{
						TDS.Core.TDS_Token.DecodeCachedString(typeof(SubQueryExecutor), 4, 1094182285),
						a.GetValue(),
						MelmeTro.Formatters.toitalic.Ⴃ(991531434, 'x', 3),
						prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex, '\u026C', 613)
					}));
				}
				return result;
			}

			public override object Add(IValue a, IValue b)
			{
				double num2 = (double)a.GetValue();
				double num3 = ToDouble(b);
				return num2 + num3;
			}

			public override object Subtract(IValue a, IValue b)
			{
				return DoubleSubtract(a, b);
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				return a;
			}

			public override int Compare(IValue a, IValue b)
			{
				double num = (double)a.GetValue();
				double num2 = ToDouble(b);
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : -1;
			}
		}

		internal sealed class NegatedDoubleOperations : DoubleOperations
		{
			public static NegatedDoubleOperations Instance83 = new NegatedDoubleOperations();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// The operands are swapped and the result negated, so the value still equals a - b
				// with a parsed as double.
				return -(double)base.Subtract(b, a);
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				return new Value((object)ToDouble(a));
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}
		}

		internal class CoercibleOperandBase : ArithmeticOperandBase
		{
			public static CoercibleOperandBase Instance = new CoercibleOperandBase();

			private float MixedSubtract(IValue a, IValue b)
			{
				// The long is widened to float, which is exact only up to 2^24; 16777217L becomes
				// 16777216f.
				float result = (long)a.GetValue() - (float)b.GetValue();
				return result;
			}

			public override object Add(IValue a, IValue b)
			{
				// The result is boxed as float.
				return (long)a.GetValue() + (float)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return MixedSubtract(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				float num = (long)a.GetValue();
				float num2 = (float)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : -1;
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				// Wraps the long, widened to float, in a new Value so it can join the float
				// operations.
				return new Value((object)(float)(long)a.GetValue());
			}
		}

		private class LongDoubleOperations : ArithmeticOperandBase
		{
			public static LongDoubleOperations Instance = new LongDoubleOperations();

			private double LongDoubleSubtract(IValue a, IValue b)
			{
				// Long to double is exact up to 2^53, a wider range than the float pairing.
				double num = (long)a.GetValue();
				double num2 = (double)b.GetValue();
				return num - num2;
			}

			public override object Add(IValue a, IValue b)
			{
				return (long)a.GetValue() + (double)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return LongDoubleSubtract(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				double num = (long)a.GetValue();
				double num2 = (double)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : -1;
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				// Wraps the long, widened to double, in a new Value.
				return new Value((object)(double)(long)a.GetValue());
			}
		}

		internal sealed class ShortOperations : ArithmeticOperandBase
		{
			public static ShortOperations Instance = new ShortOperations();

			private int ShortSubtract(IValue a, IValue b)
			{
				// The shorts are promoted to int before subtracting, so 32767 - (-1) gives 32768
				// with no short overflow.
				int result = (short)a.GetValue() - (short)b.GetValue();
				return result;
			}

			public override object Add(IValue a, IValue b)
			{
				// The sum is boxed as int, not short.
				return (short)a.GetValue() + (short)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				object result = ShortSubtract(a, b);
				return result;
			}

			public override int Compare(IValue a, IValue b)
			{
				// Compare returns the raw difference instead of -1, 0 or 1, so comparing 10 with 3
				// gives 7 and callers can rely only on its sign.
				int result = ShortSubtract(a, b);
				return result;
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				return a;
			}
		}

		private sealed class IntOperations : ArithmeticOperandBase
		{
			public static IntOperations Instance = new IntOperations();

			private int IntSubtract(IValue a, IValue b)
			{
				int result = (int)a.GetValue() - (int)b.GetValue();
				return result;
			}

			public override object Add(IValue a, IValue b)
			{
				int num2 = (int)a.GetValue();
				int num3 = (int)b.GetValue();
				return num2 + num3;
			}

			public override object Subtract(IValue a, IValue b)
			{
				object result = IntSubtract(a, b);
				return result;
			}

			public override int Compare(IValue a, IValue b)
			{
				// This compares the values directly rather than subtracting, which avoids wrapping
				// for extreme ints.
				int num = (int)a.GetValue();
				int num2 = (int)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : -1;
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				return a;
			}
		}

		internal class ReversibleOperandBase : ArithmeticOperandBase
		{
			public static ReversibleOperandBase Instance = new ReversibleOperandBase();

			private int ShortIntSubtract(IValue a, IValue b)
			{
				// The short is promoted to int, and the result is int.
				int result = (short)a.GetValue() - (int)b.GetValue();
				return result;
			}

			public override object Add(IValue a, IValue b)
			{
				return (short)a.GetValue() + (int)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				object result = ShortIntSubtract(a, b);
				return result;
			}

			public override int Compare(IValue a, IValue b)
			{
				int num = (short)a.GetValue();
				int num2 = (int)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : -1;
			}

			public override IValue ConvertValue(IValue a, int b)
			{
				// A boxed short must be unboxed as short first, because a direct (int) unbox would
				// throw, and only then widened to int.
				short num = (short)a.GetValue();
				return new Value((object)(int)num);
			}
		}

		private partial class LongOperations : ArithmeticOperandBase
		{
			public static LongOperations Instance = new LongOperations();

			private long LongSubtract(IValue a, IValue b)
			{
				// The left operand is unboxed as short and widened to long, while the right must
				// be a boxed long.
				long num2 = (short)a.GetValue();
				long num3 = (long)b.GetValue();
				return num2 - num3;
			}
		}
	}
}

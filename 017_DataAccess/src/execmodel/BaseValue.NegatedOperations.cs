/*
 * Nested operand handlers of BaseValue, each doing Add, Subtract, Compare and ConvertValue for one
 * fixed pair of boxed numeric types read through IValue.GetValue(). The forward handlers unbox a
 * and b to set types and compute directly. The reversed handlers derive from a forward handler or
 * base class, call it with (b, a), and negate Subtract and Compare using a − b = −(b − a) and
 * compare(a, b) = −compare(b, a), so one forward handler serves both operand orders. Each handler
 * is reached through a static singleton field, and an unboxing cast throws InvalidCastException
 * when the boxed type differs from the one expected.
 */
using MelmeTro;

namespace execmodel
{
	public abstract partial class BaseValue : IValue
	{
		private partial class LongOperations : ArithmeticOperandBase
		{
			/// <summary>
			/// The first operand must be a boxed short and is widened to long before the add; the
			/// second must be a boxed long.
			/// </summary>
			public override object Add(IValue a, IValue b)
			{
				return (short)a.GetValue() + (long)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return LongSubtract(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				// Both sides are widened to long, so the comparison is exact and the result is
				// only -1, 0 or 1.
				long num = (short)a.GetValue();
				long num2 = (long)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : (-1);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				// Turns the boxed short into a boxed long inside a new Value, so later long-long
				// handling can unbox it as long.
				object obj = new Value((object)(long)(short)a.GetValue());
				return (IValue)obj;
			}

			static LongOperations()
			{
				// Runs once before LongOperations is first used and fills the inherited Instance,
				// which the derived NegatedLong hides with its own field.
				Instance = new LongOperations();
			}
		}

		private sealed class ReversedSum : ReversibleOperandBase
		{
			public static ReversedSum Instance11 = new ReversedSum();

			public override object Add(IValue a, IValue b)
			{
				// Swapping the operands lets the base handler receive them in the order it
				// expects.
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// Negating b − a gives a − b; the base result must be a boxed int, otherwise this
				// unboxing cast throws.
				return -(int)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				// Negating the swapped comparison keeps the sign meaning for (a, b): if b < a the
				// base returns -1 and this returns 1.
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				// Reversed handlers leave the operand as it is and return it unchanged.
				object obj = a;
				return obj as IValue;
			}
		}

		private class IntLongDifference : ArithmeticOperandBase
		{
			public static IntLongDifference Instance = new IntLongDifference();

			private long ComputeIntLongDifference(IValue a, IValue b)
			{
				// The int is widened to long before subtracting, so int.MinValue − 1L gives
				// -2147483649 with no int overflow.
				return (int)a.GetValue() - (long)b.GetValue();
			}

			public override object Add(IValue a, IValue b)
			{
				return (int)a.GetValue() + (long)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return ComputeIntLongDifference(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				long num = (int)a.GetValue();
				long num2 = (long)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : (-1);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = new Value((object)(long)(int)a.GetValue());
				return obj as IValue;
			}
		}

		private sealed class NegatedLong : LongOperations
		{
			/// <summary>
			/// The new keyword hides LongOperations.Instance, so NegatedLong.Instance is this
			/// subclass while LongOperations.Instance still holds the base handler.
			/// </summary>
			public static new NegatedLong Instance = new NegatedLong();

			public override object Add(IValue a, IValue b)
			{
				// With the swap, b is the operand unboxed as short and a the one unboxed as long,
				// so this serves a long first operand with a short second.
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// LongSubtract returns a long here, so negating its result for (b, a) yields a −
				// b.
				return -(long)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return (IValue)obj;
			}
		}

		private sealed class ReversedIntLong : IntLongDifference
		{
			public static ReversedIntLong Instance9 = new ReversedIntLong();

			public override object Add(IValue a, IValue b)
			{
				// Serves a long first operand with an int second: base.Add(b, a) unboxes b as int
				// and a as long.
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// For a = 5L and b = 2, the base computes 2 − 5 = -3 and the negation returns 3,
				// which is 5 − 2.
				return -(long)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				// For a = 5L and b = 2, the base compare of (2, 5L) returns -1 and this returns 1.
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		private sealed class LongDifference : ArithmeticOperandBase
		{
			public static LongDifference Instance = new LongDifference();

			private long ComputeLongDifference(IValue a, IValue b)
			{
				// Both operands must be boxed longs; overflow wraps unless the code is compiled as
				// checked.
				return (long)a.GetValue() - (long)b.GetValue();
			}

			public override object Add(IValue a, IValue b)
			{
				return (long)a.GetValue() + (long)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return ComputeLongDifference(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				long num = (long)a.GetValue();
				long num2 = (long)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : (-1);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		internal sealed class NegatedFloat : FloatOperandBase
		{
			/// <summary>
			/// Hides FloatOperandBase.Instance so this name resolves to the reversed handler.
			/// </summary>
			public static new NegatedFloat Instance = new NegatedFloat();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// The base Subtract must return a boxed float for this cast to succeed.
				return -(float)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return (IValue)obj;
			}
		}

		internal sealed class NegatedSingle : IntFloatOperations
		{
			public static NegatedSingle Instance5 = new NegatedSingle();

			public override object Add(IValue a, IValue b)
			{
				// Serves the reverse operand order of IntFloatOperations by handing it (b, a).
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				return -(float)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		internal sealed class NegatedDouble : DoubleOperandBase
		{
			public static NegatedDouble Instance7 = new NegatedDouble();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// The base Subtract must return a boxed double for this cast to succeed.
				return -(double)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return (IValue)obj;
			}
		}

		internal sealed class ReversedNegatedDouble : DoubleReversibleBase
		{
			public static ReversedNegatedDouble Instance3 = new ReversedNegatedDouble();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// Same reversal pattern over DoubleReversibleBase; the base result must be a boxed
				// double.
				return -(double)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return (IValue)obj;
			}
		}

		internal sealed class NegatedFloatCoercion : CoercibleOperandBase
		{
			public static NegatedFloatCoercion Instance8 = new NegatedFloatCoercion();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// Reverses CoercibleOperandBase; its Subtract must return a boxed float here.
				return -(float)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		private sealed class NegatedDoubleOperation : LongDoubleOperations
		{
			public static NegatedDoubleOperation Instance6 = new NegatedDoubleOperation();

			public override object Add(IValue a, IValue b)
			{
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// Reverses LongDoubleOperations; its Subtract must return a boxed double.
				return -(double)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return (IValue)obj;
			}
		}

		internal sealed class SingleDifference : ArithmeticOperandBase
		{
			public static SingleDifference Instance = new SingleDifference();

			private float ComputeSingleDifference(IValue a, IValue b)
			{
				return (float)a.GetValue() - (float)b.GetValue();
			}

			public override object Add(IValue a, IValue b)
			{
				return (float)a.GetValue() + (float)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return ComputeSingleDifference(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				float num = (float)a.GetValue();
				float num2 = (float)b.GetValue();
				// If either value is NaN, both == and > are false, so the result is -1 rather than
				// 0.
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : (-1);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		internal class DoubleSum : ArithmeticOperandBase
		{
			public static DoubleSum Instance = new DoubleSum();

			private double ComputeDoubleSum(IValue a, IValue b)
			{
				// Returns a minus b, with a unboxed as double and b unboxed as float and widened
				// to double.
				return (double)a.GetValue() - (float)b.GetValue();
			}

			public override object Add(IValue a, IValue b)
			{
				return (double)a.GetValue() + (float)b.GetValue();
			}

			public override object Subtract(IValue a, IValue b)
			{
				return ComputeDoubleSum(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				double num = (double)a.GetValue();
				// The float is widened before comparing: 0.1f becomes 0.10000000149011612, so a
				// double 0.1 against it compares as -1, not 0.
				double num2 = (float)b.GetValue();
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : (-1);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		internal sealed class DoubleNegation : DoubleSum
		{
			public static DoubleNegation Instance4 = new DoubleNegation();

			public override object Add(IValue a, IValue b)
			{
				// Serves a float first operand with a double second, since DoubleSum expects
				// double then float.
				return base.Add(b, a);
			}

			public override object Subtract(IValue a, IValue b)
			{
				return -(double)base.Subtract(b, a);
			}

			public override int Compare(IValue a, IValue b)
			{
				return -base.Compare(b, a);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				// Unlike the other reversed handlers, this one converts: the boxed float becomes a
				// boxed double in a new Value.
				object obj = new Value((object)(double)(float)a.GetValue());
				return (IValue)obj;
			}
		}

		internal sealed class DoubleDifference : ArithmeticOperandBase
		{
			public static DoubleDifference Instance = new DoubleDifference();

			private double ComputeDoubleDifference(IValue a, IValue b)
			{
				return (double)a.GetValue() - (double)b.GetValue();
			}

			public override object Add(IValue a, IValue b)
			{
				double num = (double)a.GetValue();
				double num2 = (double)b.GetValue();
				return num + num2;
			}

			public override object Subtract(IValue a, IValue b)
			{
				return ComputeDoubleDifference(a, b);
			}

			public override int Compare(IValue a, IValue b)
			{
				double num = (double)a.GetValue();
				double num2 = (double)b.GetValue();
				// As in the other comparisons, a NaN on either side falls through to -1.
				if (num == num2)
				{
					return 0;
				}
				return (num > num2) ? 1 : (-1);
			}

			public override IValue ConvertValue(IValue a, int fromType)
			{
				object obj = a;
				return obj as IValue;
			}
		}

		internal partial class DecimalCompareBase : ArithmeticOperandBase
		{
			public static DecimalCompareBase Instance;

			public override object Add(IValue a, IValue b)
			{
				// Both operands must be boxed decimals; they are passed with two fixed integer
				// arguments to AddDecimals, which computes the result.
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)a.GetValue(), (decimal)b.GetValue(), 541, 566);
			}

			public override object Subtract(IValue a, IValue b)
			{
				// Subtraction goes to SubtractDecimals in the same way, with its own pair of fixed
				// integer arguments.
				return DataAccess.BulkInsertStatement.SubtractDecimals((decimal)a.GetValue(), (decimal)b.GetValue(), 155, 174);
			}
		}
	}
}

/*
 * Lets a decimal value be added to, subtracted from, compared with and converted against a value
 * of another type: long, short, int, float, double, bool, or any value read as decimal text. Each
 * non-reversed handler expects the decimal on the left and unboxes the right operand to its own
 * exact type before widening it to decimal. Each Reversed handler expects the decimal on the right
 * and calls its base with the arguments swapped; for Compare it also negates the result. Every
 * class builds one shared instance in its static constructor and stores it in a static field.
 */
using System;
using DataAccess;

namespace execmodel
{
	public abstract partial class BaseValue : IValue
	{
		internal partial class DecimalCompareBase : BaseValue.ArithmeticOperandBase
		{
			/// <summary>
			/// Both operands must box a decimal, because these casts unbox and throw
			/// InvalidCastException for any other boxed type; the sign of CompareTo is the sign of
			/// left minus right.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				decimal d = (decimal)right.GetValue();
				return num.CompareTo(d);
			}

			/// <summary>
			/// Both sides are already decimal, so the value is returned unchanged and targetType is
			/// ignored.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			/// <summary>
			/// The static constructor runs once, before the type is first used, so every caller
			/// shares the single handler stored in Instance.
			/// </summary>
			static DecimalCompareBase()
			{
				BaseValue.DecimalCompareBase.Instance = new BaseValue.DecimalCompareBase();
			}
		}

		/// <summary>
		/// Handles a boxed decimal on the left and a boxed long on the right.
		/// </summary>
		private class LongOperand : BaseValue.DecimalCompareBase
		{
			public static BaseValue.LongOperand Instance79;

			public override object Add(IValue left, IValue right)
			{
				// The right operand must box exactly a long, and every long converts to decimal
				// without loss; the two trailing numbers are passed to AddDecimals as they stand.
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)left.GetValue(), new decimal((long)right.GetValue()), 149, 190);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BulkInsertStatement.SubtractDecimals((decimal)left.GetValue(), new decimal((long)right.GetValue()), 500, 449);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			public override int Compare(IValue left, IValue right)
			{
				// Example: left 5.5m and right 5L compare 5.5 with 5 and give a positive result.
				decimal num = (decimal)left.GetValue();
				decimal d = new decimal((long)right.GetValue());
				return num.CompareTo(d);
			}

			static LongOperand()
			{
				BaseValue.LongOperand.Instance79 = new BaseValue.LongOperand();
			}
		}

		/// <summary>
		/// Handles a boxed long on the left and a boxed decimal on the right, reusing LongOperand
		/// by swapping the arguments.
		/// </summary>
		private sealed class ReversedLongOperand : BaseValue.LongOperand
		{
			public static BaseValue.ReversedLongOperand Instance81;

			public override object Add(IValue left, IValue right)
			{
				// The swap puts the decimal first, where the base cast expects it; because
				// addition is commutative, the sum is the same.
				return base.Add(right, left);
			}

			public override object Subtract(IValue left, IValue right)
			{
				// The base computes right minus left: with left 10L and right 2.5m it yields 2.5 −
				// 10 = −7.5. That result is unboxed as decimal and passed to NegateDecimal.
				return BlockCipherAlgorithm.NegateDecimal((decimal)base.Subtract(right, left), 'S', '\b');
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				// Unlike the base class, this converts the long operand into a new decimal Value
				// instead of returning it unchanged.
				return new Value((object)new decimal((long)value.GetValue()));
			}

			public override int Compare(IValue left, IValue right)
			{
				// Swapping and then negating keeps the sign meaning left versus right: for left 3L
				// and right 4m, the base sees 4 against 3 (positive), and negation gives negative,
				// meaning 3 is less than 4.
				return -base.Compare(right, left);
			}

			static ReversedLongOperand()
			{
				BaseValue.ReversedLongOperand.Instance81 = new BaseValue.ReversedLongOperand();
			}
		}

		private class ShortOperand : BaseValue.DecimalCompareBase
		{
			public static BaseValue.ShortOperand Instance43;

			public override object Add(IValue left, IValue right)
			{
				// The double cast is required: unboxing needs the exact boxed type short, and the
				// widening to int then selects the decimal(int) constructor.
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)left.GetValue(), new decimal((int)(short)right.GetValue()), 803, 776);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BulkInsertStatement.SubtractDecimals((decimal)left.GetValue(), new decimal((int)(short)right.GetValue()), 163, 150);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				// The same unbox-then-widen route as Add, so a right operand boxed as int rather
				// than short throws InvalidCastException.
				decimal d = new decimal((int)(short)right.GetValue());
				return num.CompareTo(d);
			}

			static ShortOperand()
			{
				BaseValue.ShortOperand.Instance43 = new BaseValue.ShortOperand();
			}
		}

		internal class IntOperand : BaseValue.DecimalCompareBase
		{
			public static BaseValue.IntOperand Instance47;

			public override object Add(IValue left, IValue right)
			{
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)left.GetValue(), new decimal((int)right.GetValue()), 591, 612);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BulkInsertStatement.SubtractDecimals((decimal)left.GetValue(), new decimal((int)right.GetValue()), 337, 356);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				decimal d = new decimal((int)right.GetValue());
				return num.CompareTo(d);
			}

			static IntOperand()
			{
				BaseValue.IntOperand.Instance47 = new BaseValue.IntOperand();
			}
		}

		/// <summary>
		/// Handles a short on the left and a decimal on the right, following the same swap pattern
		/// as ReversedLongOperand.
		/// </summary>
		private sealed class ReversedShortOperand : BaseValue.ShortOperand
		{
			public static BaseValue.ReversedShortOperand Instance80;

			public override object Add(IValue left, IValue right)
			{
				return base.Add(right, left);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BlockCipherAlgorithm.NegateDecimal((decimal)base.Subtract(right, left), 'Ϩ', 'γ');
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((object)new decimal((int)(short)value.GetValue()));
			}

			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			static ReversedShortOperand()
			{
				BaseValue.ReversedShortOperand.Instance80 = new BaseValue.ReversedShortOperand();
			}
		}

		/// <summary>
		/// Handles an int on the left and a decimal on the right, following the same swap pattern.
		/// </summary>
		internal sealed class ReversedIntOperand : BaseValue.IntOperand
		{
			public static BaseValue.ReversedIntOperand Instance74;

			public override object Add(IValue left, IValue right)
			{
				return base.Add(right, left);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BlockCipherAlgorithm.NegateDecimal((decimal)base.Subtract(right, left), 'á', 'º');
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((object)new decimal((int)value.GetValue()));
			}

			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			static ReversedIntOperand()
			{
				BaseValue.ReversedIntOperand.Instance74 = new BaseValue.ReversedIntOperand();
			}
		}

		internal class FloatOperand : BaseValue.DecimalCompareBase
		{
			public static BaseValue.FloatOperand Instance45;

			public override object Add(IValue left, IValue right)
			{
				// decimal(float) rounds to at most 7 significant digits, so 0.1f becomes exactly
				// 0.1m. It throws OverflowException for NaN, infinity or a magnitude beyond the
				// decimal range.
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)left.GetValue(), new decimal((float)right.GetValue()), 555, 512);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BulkInsertStatement.SubtractDecimals((decimal)left.GetValue(), new decimal((float)right.GetValue()), 577, 628);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				decimal d = new decimal((float)right.GetValue());
				// Because of that rounding, 0.1m compares equal to 0.1f here, even though the
				// float's binary value is not exactly 0.1.
				return num.CompareTo(d);
			}

			static FloatOperand()
			{
				BaseValue.FloatOperand.Instance45 = new BaseValue.FloatOperand();
			}
		}

		internal sealed class ReversedFloatOperand : BaseValue.FloatOperand
		{
			public static BaseValue.ReversedFloatOperand Instance78;

			public override object Add(IValue left, IValue right)
			{
				return base.Add(right, left);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BlockCipherAlgorithm.NegateDecimal((decimal)base.Subtract(right, left), 'Ǿ', 'ƥ');
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((object)new decimal((float)value.GetValue()));
			}

			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			static ReversedFloatOperand()
			{
				BaseValue.ReversedFloatOperand.Instance78 = new BaseValue.ReversedFloatOperand();
			}
		}

		internal class DoubleOperand : BaseValue.DecimalCompareBase
		{
			public static BaseValue.DoubleOperand Instance82;

			public override object Add(IValue left, IValue right)
			{
				// decimal(double) rounds to at most 15 significant digits and throws
				// OverflowException for NaN, infinity or out-of-range values.
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)left.GetValue(), new decimal((double)right.GetValue()), 824, 787);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BulkInsertStatement.SubtractDecimals((decimal)left.GetValue(), new decimal((double)right.GetValue()), 474, 495);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				decimal d = new decimal((double)right.GetValue());
				return num.CompareTo(d);
			}

			static DoubleOperand()
			{
				BaseValue.DoubleOperand.Instance82 = new BaseValue.DoubleOperand();
			}
		}

		internal sealed class ReversedDoubleOperand : BaseValue.DoubleOperand
		{
			public static BaseValue.ReversedDoubleOperand Instance86;

			public override object Add(IValue left, IValue right)
			{
				return base.Add(right, left);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BlockCipherAlgorithm.NegateDecimal((decimal)base.Subtract(right, left), '͡', '̺');
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				// Converts the double operand with the same rounding into a new decimal Value.
				return new Value((object)new decimal((double)value.GetValue()));
			}

			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			static ReversedDoubleOperand()
			{
				BaseValue.ReversedDoubleOperand.Instance86 = new BaseValue.ReversedDoubleOperand();
			}
		}

		internal class DecimalOperand : BaseValue.DecimalCompareBase
		{
			public static BaseValue.DecimalOperand Instance87;

			/// <summary>
			/// Any boxed type is first rendered as text by ObjectHelper.ToText and then parsed into
			/// a decimal. On success, the result is also handed to value.FixConstant, so every Add,
			/// Subtract and Compare below has that side effect on the right operand.
			/// </summary>
			protected decimal ToDecimal(IValue value)
			{
				decimal result;
				try
				{
					result = BlockAsymmetricAlgorithm.ParseDecimal<string>(ObjectHelper.ToText<object>(value.GetValue(), 960, 'Ϸ'), 741, 752);
					value.FixConstant((object)result);
				}
				catch (Exception ex)
				{
					// A failure in formatting, parsing or FixConstant is rethrown as a plain
					// Exception. Its message is a prefix from DecodeCachedString followed by the
					// original message; the original exception is not attached as InnerException.
					throw new Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(Sha512224Managed), 1, 1094182465) + prirolor.FileMakerDataAccess.GetMessage<Exception>(ex, 'Ǿ', 503));
				}
				return result;
			}

			public override object Add(IValue left, IValue right)
			{
				// Only the right operand goes through the text route; the left must still box a
				// decimal.
				return MelmeTro.Formatters.dayofweek.AddDecimals((decimal)left.GetValue(), ToDecimal(right), 811, 768);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BulkInsertStatement.SubtractDecimals((decimal)left.GetValue(), ToDecimal(right), 654, 699);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}

			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				decimal d = ToDecimal(right);
				return num.CompareTo(d);
			}

			static DecimalOperand()
			{
				BaseValue.DecimalOperand.Instance87 = new BaseValue.DecimalOperand();
			}
		}

		/// <summary>
		/// Handles the text-parsed operand on the left and a boxed decimal on the right.
		/// </summary>
		internal sealed class ReversedDecimalOperand : BaseValue.DecimalOperand
		{
			public static BaseValue.ReversedDecimalOperand Instance88;

			public override object Add(IValue left, IValue right)
			{
				return base.Add(right, left);
			}

			public override object Subtract(IValue left, IValue right)
			{
				return BlockCipherAlgorithm.NegateDecimal((decimal)base.Subtract(right, left), 'ƫ', 'ǰ');
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				// Unlike the other Reversed conversions, this one parses through ToDecimal, so
				// FixConstant also runs on the converted value.
				return new Value((object)ToDecimal(value));
			}

			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			static ReversedDecimalOperand()
			{
				BaseValue.ReversedDecimalOperand.Instance88 = new BaseValue.ReversedDecimalOperand();
			}
		}

		/// <summary>
		/// Derives from ComparableOperandBase rather than ArithmeticOperandBase, so only comparison
		/// and conversion are defined for bool.
		/// </summary>
		internal class BoolOperand : BaseValue.ComparableOperandBase
		{
			public static BaseValue.BoolOperand Instance;

			public override int Compare(IValue left, IValue right)
			{
				decimal num = (decimal)left.GetValue();
				// true maps to 1 and false to 0: left 1m with right true gives 0, and left 0.5m
				// with right true gives a negative result.
				decimal d = (bool)right.GetValue() ? new decimal(1) : new decimal(0);
				return num.CompareTo(d);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				// A decimal becomes true only when CompareDecimals against 1 returns 0, so 1m
				// becomes true; targetType is ignored.
				bool flag = ValueBase.CompareDecimals((decimal)value.GetValue(), new decimal(1), 'Ȝ', 586) == 0;
				return new Value((object)flag);
			}

			static BoolOperand()
			{
				BaseValue.BoolOperand.Instance = new BaseValue.BoolOperand();
			}
		}

		internal sealed class ReversedBoolOperand : BaseValue.BoolOperand
		{
			public static BaseValue.ReversedBoolOperand Instance;

			/// <summary>
			/// Handles a bool on the left and a decimal on the right, swapping the arguments and
			/// negating the result as the other Reversed handlers do.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				// Returns the value unchanged, whereas the base turns a decimal into a bool.
				return value;
			}

			static ReversedBoolOperand()
			{
				BaseValue.ReversedBoolOperand.Instance = new BaseValue.ReversedBoolOperand();
			}
		}

		internal sealed partial class ByteOperand : BaseValue.ArithmeticOperandBase
		{
			public static BaseValue.ByteOperand Instance;
		}
	}
}

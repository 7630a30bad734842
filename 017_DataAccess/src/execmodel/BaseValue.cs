/*
 * Supplies the per-type-pair operation objects that carry out add, subtract, compare and convert
 * on two IValue operands: dates, strings, numbers mixed across short/int and float/double, and
 * numbers against bools. Each class holds one static instance, so a single shared object serves
 * every pair of operands of its type combination. Each Compare or Add method casts GetValue() to
 * the exact CLR types it was built for, so it may only be used when the left and right operands
 * have those types. The "reverse" variants handle the same type pair with the operands swapped,
 * either by converting the other side or by calling the base Compare with its arguments reversed
 * and negating the result.
 */
using System;
using DataAccess;
using MelmeTro.core;

namespace execmodel
{
	public abstract partial class BaseValue : IValue
	{
		internal partial class DateTimeOperationBase : BinaryOperation
		{
			/// <summary>
			/// Sets the inherited static Instance when the type is first used, so code that reads
			/// DateTimeOperationBase.Instance gets an object without creating one.
			/// </summary>
			static DateTimeOperationBase()
			{
				Instance = new DateTimeOperationBase();
			}
		}

		private sealed class DateTimeComparison : DateTimeOperationBase
		{
			public static DateTimeComparison Instance85 = new DateTimeComparison();

			/// <summary>
			/// The left operand is converted to a DateTime using the right operand's EvdefenType()
			/// code. The right operand must already hold a DateTime, or the cast fails. The
			/// converted date goes to left.FixConstant before the comparison.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				DateTime leftDate = ToDateTime(left, right.EvdefenType());
				DateTime rightDate = (DateTime)right.GetValue();
				left.FixConstant(leftDate);
				return CompareDateTimes(leftDate, rightDate);
			}

			/// <summary>
			/// targetType is passed to ToDateTime, and the result is wrapped in a new Value.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value(ToDateTime(value, targetType));
			}
		}

		internal sealed class DateTimeReverseComparison : DateTimeOperationBase
		{
			/// <summary>
			/// The new modifier hides the Instance inherited from DateTimeOperationBase, so
			/// DateTimeReverseComparison.Instance gives this subclass.
			/// </summary>
			public static new DateTimeReverseComparison Instance = new DateTimeReverseComparison();

			/// <summary>
			/// This mirrors DateTimeComparison. Here the left side must already be a DateTime, and
			/// the right side is converted using the left's EvdefenType() and then passed to
			/// right.FixConstant.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				DateTime leftDate = (DateTime)left.GetValue();
				DateTime rightDate = ToDateTime(right, left.EvdefenType());
				right.FixConstant(rightDate);
				return CompareDateTimes(leftDate, rightDate);
			}

			/// <summary>
			/// Returns the operand unchanged and ignores targetType.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}
		}

		private sealed class StringOperations : BinaryOperation
		{
			public static StringOperations Instance = new StringOperations();

			public override object Add(IValue left, IValue right)
			{
				return QueryPreparationStatement.ConcatenateValues<string, string>((string)left.GetValue(), (string)right.GetValue(), 447, 425);
			}

			/// <summary>
			/// Both operands must be strings. The sign of the result comes from
			/// Utilities.CompareToIgnoreCase__.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				return Utilities.CompareToIgnoreCase__((string)left.GetValue(), (string)right.GetValue());
			}

			/// <summary>
			/// Any value is first turned into text by ValueResolver.Stringify and then passed
			/// through StringConverter2.Normalize before it is wrapped.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				string text = ValueResolver.Stringify<object>(value.GetValue(), 'Ř', 338);
				return new Value(StringConverter2.Normalize<string>(text, '̆', '̜'));
			}
		}

		private sealed class TrimmingStringOperations : BinaryOperation
		{
			public static TrimmingStringOperations Instance = new TrimmingStringOperations();

			/// <summary>
			/// Receives the text and the length of the longer string from Compare. It builds a
			/// format from table entries and applies it to the text, and the result is cast back to
			/// string with as.
			/// </summary>
			private static string BuildSuffix(string text, int length)
			{
				return ValueConverter.Apply<object, string>(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079493514, 0, 6, 5L), length, ResponseParser.DecodeStringAlternate(1, 333518265, ';'), 394, 413), text, 82, '\u001F') as string;
			}

			public override object Add(IValue left, IValue right)
			{
				return QueryPreparationStatement.ConcatenateValues<string, string>((string)left.GetValue(), (string)right.GetValue(), 61, 43);
			}

			public override int Compare(IValue left, IValue right)
			{
				string leftText = (string)left.GetValue();
				string rightText = (string)right.GetValue();
				// Positive means the left text is longer and negative means the right text is
				// longer. For example, "ab" against "abc" gives -1, so "ab" is rebuilt by
				// BuildSuffix with length 3 before comparing.
				int difference = ExistsExecutor.GetLength<string>(leftText, 'ő', 'ť') - ExistsExecutor.GetLength<string>(rightText, 'ɔ', 'ɠ');
				// When both texts are the same length, neither is rewritten and they are compared
				// as they are.
				if (difference > 0)
				{
					rightText = BuildSuffix(rightText, ExistsExecutor.GetLength<string>(leftText, 'ή', 'Κ'));
				}
				else if (difference < 0)
				{
					leftText = BuildSuffix(leftText, ExistsExecutor.GetLength<string>(rightText, 'ϗ', 'ϣ'));
				}
				return Utilities.CompareToIgnoreCase__(leftText, rightText);
			}

			/// <summary>
			/// This does the same as StringOperations.ConvertValue, with one extra step: the
			/// normalized text also goes through Utilities.TrimEnd.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				string text = ValueResolver.Stringify<object>(value.GetValue(), 'ɱ', 635);
				return new Value(Utilities.TrimEnd(StringConverter2.Normalize<string>(text, 'ʩ', 'ʳ')));
			}
		}

		internal class FloatOperandBase : ArithmeticOperandBase
		{
			public static FloatOperandBase Instance = new FloatOperandBase();

			private float SubtractShortFloat(IValue left, IValue right)
			{
				// The left value must be boxed as short and the right as float. The short is
				// widened to float, so the result is a float.
				return (short)left.GetValue() - (float)right.GetValue();
			}

			public override object Add(IValue left, IValue right)
			{
				return (short)left.GetValue() + (float)right.GetValue();
			}

			public override object Subtract(IValue left, IValue right)
			{
				return SubtractShortFloat(left, right);
			}

			/// <summary>
			/// The left value is a short and the right a float, and both are compared as floats.
			/// The result is only 0, 1 or -1. If either side is NaN, the == and &gt; tests both
			/// fail, so the method returns -1.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				float leftNumber = (short)left.GetValue();
				float rightNumber = (float)right.GetValue();
				if (leftNumber == rightNumber)
				{
					return 0;
				}
				return leftNumber > rightNumber ? 1 : -1;
			}

			/// <summary>
			/// Unboxes the value as short and only then widens it to float. Any other boxed type
			/// makes the cast throw.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((float)(short)value.GetValue());
			}
		}

		internal class IntFloatOperations : ArithmeticOperandBase
		{
			public static IntFloatOperations Instance = new IntFloatOperations();

			private float SubtractIntFloat(IValue left, IValue right)
			{
				// The int is widened to float, and ints above 2^24 can round. For example,
				// 16777217 becomes 16777216f, which can make Compare return 0 for unequal values.
				float leftNumber = (int)left.GetValue();
				float rightNumber = (float)right.GetValue();
				return leftNumber - rightNumber;
			}

			public override object Add(IValue left, IValue right)
			{
				return (int)left.GetValue() + (float)right.GetValue();
			}

			public override object Subtract(IValue left, IValue right)
			{
				return SubtractIntFloat(left, right);
			}

			/// <summary>
			/// Works like the short/float Compare, but the left value is unboxed as int.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				float leftNumber = (int)left.GetValue();
				float rightNumber = (float)right.GetValue();
				if (leftNumber == rightNumber)
				{
					return 0;
				}
				return leftNumber > rightNumber ? 1 : -1;
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((float)(int)value.GetValue());
			}
		}

		internal class DoubleOperandBase : ArithmeticOperandBase
		{
			public static DoubleOperandBase Instance = new DoubleOperandBase();

			/// <summary>
			/// A short widens exactly to double, so here, unlike in the float classes, only the
			/// right-hand value limits precision.
			/// </summary>
			private double SubtractShortDouble(IValue left, IValue right)
			{
				return (short)left.GetValue() - (double)right.GetValue();
			}

			public override object Add(IValue left, IValue right)
			{
				return (short)left.GetValue() + (double)right.GetValue();
			}

			public override object Subtract(IValue left, IValue right)
			{
				return SubtractShortDouble(left, right);
			}

			/// <summary>
			/// Returns 0, 1 or -1. A NaN on the right makes it return -1.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				double leftNumber = (short)left.GetValue();
				double rightNumber = (double)right.GetValue();
				if (leftNumber == rightNumber)
				{
					return 0;
				}
				return leftNumber > rightNumber ? 1 : -1;
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((double)(short)value.GetValue());
			}
		}

		internal class DoubleReversibleBase : ArithmeticOperandBase
		{
			public static DoubleReversibleBase Instance = new DoubleReversibleBase();

			private double SubtractIntDouble(IValue left, IValue right)
			{
				return (int)left.GetValue() - (double)right.GetValue();
			}

			public override object Add(IValue left, IValue right)
			{
				return (int)left.GetValue() + (double)right.GetValue();
			}

			public override object Subtract(IValue left, IValue right)
			{
				return SubtractIntDouble(left, right);
			}

			public override int Compare(IValue left, IValue right)
			{
				// Every int value fits exactly in a double, so the equality test is exact for the
				// left side.
				double leftNumber = (int)left.GetValue();
				double rightNumber = (double)right.GetValue();
				if (leftNumber == rightNumber)
				{
					return 0;
				}
				return leftNumber > rightNumber ? 1 : -1;
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((double)(int)value.GetValue());
			}
		}

		internal abstract class ComparableOperandBase : ArithmeticOperandBase
		{
			/// <summary>
			/// Builds a message from seven parts and always throws. The parts are fixed decoded
			/// strings placed around the descriptions of both operands and the left raw value.
			/// </summary>
			private void ThrowUnsupported(IValue left, IValue right)
			{
				object leftText = DescribeValue(left);
				object rightText = DescribeValue(right);
				string[] parts = new string[7];
				parts[0] = ResponseParser.DecodeStringFromTable(3, 851938948, '\u0098');
				parts[1] = (string)leftText;
				parts[2] = ReturnValueCommand.DecodeTableEntry(1079458789, 12, 2, 1L);
				parts[3] = (string)rightText;
				parts[4] = MelmeTro.Formatters.toitalic.Decode(991531827, 'G', 8);
				parts[5] = ObjectHelper.Describe<object>(left.GetValue(), 589, 'ɺ');
				parts[6] = StringResolver.DecodeString(9L, null, 994161535, 7);
				throw new Exception(string.Concat(parts));
			}

			/// <summary>
			/// The return statement after the throw is never reached. It is there only because the
			/// compiler cannot see that ThrowUnsupported always throws.
			/// </summary>
			public override object Add(IValue left, IValue right)
			{
				this.ThrowUnsupported(left, right);
				return null;
			}

			public override object Subtract(IValue left, IValue right)
			{
				this.ThrowUnsupported(left, right);
				return null;
			}
		}

		internal class ShortBoolComparison : ComparableOperandBase
		{
			public static ShortBoolComparison Instance = new ShortBoolComparison();

			/// <summary>
			/// Any non-zero short counts as 1 and false counts as 0, so the result is -1, 0 or 1.
			/// For example, 5 against true gives 1 - 1 = 0.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				int leftFlag = (short)left.GetValue() != 0 ? 1 : 0;
				int rightFlag = (bool)right.GetValue() ? 1 : 0;
				return leftFlag - rightFlag;
			}

			/// <summary>
			/// Gives true only when the short equals 1, so a value of 2 becomes false here, while
			/// Compare treats 2 as true.
			/// </summary>
			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((short)value.GetValue() == 1);
			}
		}

		internal class IntBoolComparison : ComparableOperandBase
		{
			public static IntBoolComparison Instance = new IntBoolComparison();

			public override int Compare(IValue left, IValue right)
			{
				// Same rule with an int on the left: non-zero is 1 and the bool maps to 1 or 0, so
				// 0 against true gives -1.
				int leftFlag = (int)left.GetValue() != 0 ? 1 : 0;
				int rightFlag = (bool)right.GetValue() ? 1 : 0;
				return leftFlag - rightFlag;
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value((int)value.GetValue() == 1);
			}
		}

		private sealed class NegatedShortBoolComparison : ShortBoolComparison
		{
			public static NegatedShortBoolComparison Instance2 = new NegatedShortBoolComparison();

			/// <summary>
			/// Used when the bool is on the left and the short on the right. The arguments are
			/// swapped to fit the base casts, and the sign is flipped so the result still orders
			/// left before right.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return value;
			}
		}

		private sealed partial class CastIdentityOperation : IntBoolComparison
		{
			public static CastIdentityOperation CastIdentityInstance;

			/// <summary>
			/// The int/bool counterpart of the negated short comparison. The operands are swapped
			/// for the base class and the result is negated, so a left of false and a right of 3
			/// gives -(1 - 0) = -1.
			/// </summary>
			public override int Compare(IValue left, IValue right)
			{
				return -base.Compare(right, left);
			}
		}
		// Type keys of the string decoders (typeof only), declared empty.
		internal class IntLongOperand { }
	}
}

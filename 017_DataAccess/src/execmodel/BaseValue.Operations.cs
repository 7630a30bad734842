using System;
using System.Collections.Generic;
using System.Globalization;

namespace execmodel
{
	/// <summary>
	/// The value base's own piece: the operation base the typed operations of the other pieces
	/// derive from, the table that picks one of them for two operands' types, and the helpers they
	/// call. An operation named for a pair of types compares and adds its left type with its right
	/// type; its negated twin takes the pair the other way round.
	/// </summary>
	public abstract partial class BaseValue : IValue
	{
		public abstract object GetValue();

		public abstract void SetValue(object value);

		public abstract void FixConstant(object value);

		public abstract bool GetIsNull();

		public abstract int SystemType();

		public abstract int EvdefenType();

		/// <summary>
		/// A null sorts before any value; two values compare by the operation for their types, and
		/// values of one type without an operation by their own order.
		/// </summary>
		public virtual int CompareTo(IValue other)
		{
			object left = GetValue();
			object right = other.GetValue();
			if (left == null || right == null)
				return left == null ? (right == null ? 0 : -1) : 1;
			BinaryOperation operation = GetOperation(left, right);
			if (operation != null)
				return operation.Compare(this, other);
			return System.Collections.Comparer.DefaultInvariant.Compare(left, right);
		}

		internal abstract class BinaryOperation
		{
			public virtual object Add(IValue left, IValue right)
			{
				throw new InvalidOperationException(DescribeValue(left) + " + " + DescribeValue(right));
			}

			public virtual object Subtract(IValue left, IValue right)
			{
				throw new InvalidOperationException(DescribeValue(left) + " - " + DescribeValue(right));
			}

			public abstract int Compare(IValue left, IValue right);

			/// <summary>
			/// Converts an operand to the operation's common type.
			/// </summary>
			public abstract IValue ConvertValue(IValue value, int targetType);
		}

		internal abstract class ArithmeticOperandBase : BinaryOperation
		{
		}

		/// <summary>
		/// Two dates.
		/// </summary>
		internal partial class DateTimeOperationBase
		{
			public static DateTimeOperationBase Instance;

			public override int Compare(IValue left, IValue right)
			{
				return CompareDateTimes(ToDateTime(left, right.EvdefenType()), ToDateTime(right, left.EvdefenType()));
			}

			public override IValue ConvertValue(IValue value, int targetType)
			{
				return new Value(ToDateTime(value, targetType));
			}
		}

		/// <summary>
		/// A byte and a byte's text, as ByteOperand takes two bytes: the raw difference compares.
		/// </summary>
		internal partial class ObjectOperand
		{
			static ObjectOperand()
			{
				Instance = new ObjectOperand();
			}

			public override int Compare(IValue op1, IValue op2)
			{
				return SubtractObject(op1, op2);
			}

			public override IValue ConvertValue(IValue v, int size)
			{
				return new Value(ToByte(v));
			}
		}

		/// <summary>
		/// The system types, numbered as System.TypeCode numbers them.
		/// </summary>
		internal sealed class InternalType
		{
			public static readonly InternalType TUnknown = new InternalType(TypeCode.Empty);

			private readonly TypeCode code;

			private InternalType(TypeCode code)
			{
				this.code = code;
			}

			public int Rank()
			{
				return (int)code;
			}
		}

		private static Dictionary<int, BinaryOperation> operations;

		private static void AddOperations(TypeCode left, TypeCode right, BinaryOperation operation, BinaryOperation reversed)
		{
			operations[(int)left * 32 + (int)right] = operation;
			if (reversed != null)
				operations[(int)right * 32 + (int)left] = reversed;
		}

		/// <summary>
		/// The operation for a left and a right value, by their types; null when no operation
		/// takes that pair.
		/// </summary>
		internal static BinaryOperation GetOperation(object left, object right)
		{
			if (operations == null)
			{
				operations = new Dictionary<int, BinaryOperation>();
				TypeCode b = TypeCode.Byte, s = TypeCode.Int16, i = TypeCode.Int32, l = TypeCode.Int64;
				TypeCode f = TypeCode.Single, d = TypeCode.Double, m = TypeCode.Decimal;
				TypeCode t = TypeCode.Boolean, x = TypeCode.String, dt = TypeCode.DateTime;
				AddOperations(b, b, new ByteOperand(), null);
				AddOperations(b, s, new ShortOperand2(), new NegatedShortOperand());
				AddOperations(b, i, new IntOperand2(), new NegatedIntOperand());
				AddOperations(b, l, new LongOperand2(), new NegatedLongOperand());
				AddOperations(b, f, new FloatOperand2(), new NegatedFloatOperand());
				AddOperations(b, d, new DoubleOperand2(), new NegatedDoubleOperand());
				AddOperations(m, b, new DecimalOperand2(), new NegatedDecimalOperand());
				AddOperations(b, x, new ObjectOperand(), null);
				AddOperations(s, s, new ShortOperations(), null);
				AddOperations(s, i, new ReversibleOperandBase(), new ReversedSum());
				AddOperations(s, l, new LongOperations(), new NegatedLong());
				AddOperations(s, f, new FloatOperandBase(), new NegatedFloat());
				AddOperations(s, d, new DoubleOperandBase(), new NegatedDouble());
				AddOperations(s, t, new ShortBoolComparison(), new NegatedShortBoolComparison());
				AddOperations(s, x, new ShortArithmeticOperation(), new NegatedShortArithmeticOperation());
				AddOperations(i, i, new IntOperations(), null);
				AddOperations(i, l, new IntLongDifference(), new ReversedIntLong());
				AddOperations(i, f, new IntFloatOperations(), new NegatedSingle());
				AddOperations(i, d, new DoubleReversibleBase(), new ReversedNegatedDouble());
				AddOperations(i, t, new IntBoolComparison(), new CastIdentityOperation());
				AddOperations(i, x, new IntArithmeticOperation(), new NegatedIntArithmeticOperation());
				AddOperations(l, l, new LongDifference(), null);
				AddOperations(l, f, new CoercibleOperandBase(), new NegatedFloatCoercion());
				AddOperations(l, d, new LongDoubleOperations(), new NegatedDoubleOperation());
				AddOperations(l, t, new LongEqualityOperation(), new NegatedLongEqualityOperation());
				AddOperations(l, x, new LongArithmeticOperation(), new NegatedLongOperations());
				AddOperations(f, f, new SingleDifference(), null);
				AddOperations(d, f, new DoubleSum(), new DoubleNegation());
				AddOperations(f, t, new FloatEqualityOperation(), new NegatedFloatEqualityOperation());
				AddOperations(f, x, new FloatOperations(), new NegatedFloatOperations());
				AddOperations(d, d, new DoubleDifference(), null);
				AddOperations(d, t, new DoubleEqualityOperation(), new NegatedDoubleEqualityOperation());
				AddOperations(d, x, new DoubleOperations(), new NegatedDoubleOperations());
				AddOperations(m, m, new DecimalCompareBase(), null);
				AddOperations(m, s, new ShortOperand(), new ReversedShortOperand());
				AddOperations(m, i, new IntOperand(), new ReversedIntOperand());
				AddOperations(m, l, new LongOperand(), new ReversedLongOperand());
				AddOperations(m, f, new FloatOperand(), new ReversedFloatOperand());
				AddOperations(m, d, new DoubleOperand(), new ReversedDoubleOperand());
				AddOperations(m, t, new BoolOperand(), new ReversedBoolOperand());
				AddOperations(m, x, new DecimalOperand(), new ReversedDecimalOperand());
				AddOperations(x, t, new StringEqualityOperation(), new NegatedStringEqualityOperation());
				AddOperations(x, x, new StringOperations(), null);
				AddOperations(dt, dt, new DateTimeOperationBase(), null);
				foreach (TypeCode other in new TypeCode[] { b, s, i, l, f, d, m, t, x })
					AddOperations(other, dt, new DateTimeComparison(), new DateTimeReverseComparison());
			}
			BinaryOperation operation;
			operations.TryGetValue((int)Type.GetTypeCode(left.GetType()) * 32 + (int)Type.GetTypeCode(right.GetType()), out operation);
			return operation;
		}

		/// <summary>
		/// A value as a date: a date stays as it is, anything else is read as a date's text.
		/// </summary>
		internal static DateTime ToDateTime(IValue value, int evdefenType)
		{
			object data = value.GetValue();
			if (data is DateTime)
				return (DateTime)data;
			return Convert.ToDateTime(Convert.ToString(data, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		internal static int CompareDateTimes(DateTime left, DateTime right)
		{
			return DateTime.Compare(left, right);
		}

		/// <summary>
		/// The type name of a value, as an unsupported operation reports it.
		/// </summary>
		internal static object DescribeValue(IValue value)
		{
			object data = value.GetValue();
			return data == null ? "null" : data.GetType().Name;
		}

		/// <summary>
		/// A value converted to the given data type (the type codes of SchemaSupport.GetClrType).
		/// </summary>
		internal static object Normalize(IValue value, int evdefenType)
		{
			object data = value.GetValue();
			if (data == null)
				return new Value(null, evdefenType);
			Type type = App.Messaging.SchemaSupport.GetClrType(evdefenType);
			if (type == typeof(DateTime))
				return new Value(ToDateTime(value, evdefenType), evdefenType);
			return new Value(type == typeof(object) ? data : Convert.ChangeType(data, type, CultureInfo.InvariantCulture), evdefenType);
		}
	}
}

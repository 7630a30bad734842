namespace execmodel
{
	/// <summary>
	/// The three boolean values of a condition (data type 3): true, false and the unknown null.
	/// AND and OR follow SQL's three-valued logic and answer with these same instances.
	/// </summary>
	public sealed class BooleanValue : Value
	{
		public static readonly BooleanValue TrueValue = new BooleanValue(true);

		public static readonly BooleanValue FalseValue = new BooleanValue(false);

		public static readonly BooleanValue NullBoolean = new BooleanValue(null);

		private BooleanValue(object value) : base(value, 3)
		{
		}

		/// <summary>
		/// False when either side is false, else null when either is null, else true.
		/// </summary>
		public static IValue AndCompare(IValue left, IValue right)
		{
			if (IsFalse(left) || IsFalse(right))
			{
				return FalseValue;
			}
			return left.GetIsNull() || right.GetIsNull() ? NullBoolean : TrueValue;
		}

		/// <summary>
		/// True when either side is true, else null when either is null, else false.
		/// </summary>
		public static IValue OrCompare(IValue left, IValue right)
		{
			if (IsTrue(left) || IsTrue(right))
			{
				return TrueValue;
			}
			return left.GetIsNull() || right.GetIsNull() ? NullBoolean : FalseValue;
		}

		private static bool IsTrue(IValue value)
		{
			return !value.GetIsNull() && true.Equals(value.GetValue());
		}

		private static bool IsFalse(IValue value)
		{
			return !value.GetIsNull() && false.Equals(value.GetValue());
		}
	}
}

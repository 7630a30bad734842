/*
 * Extends ResourceApplier to carry eight BigNumber4 operands. The first and third go to the base
 * constructor, the fourth into the inherited Value field, and the rest into its own fields or a
 * FieldPair.
 */
namespace DataAccess
{
	internal sealed class MultiPartExpression : ResourceApplier
	{
		private BigNumber4 operandOne;

		private BigNumber4 operandThree;

		private BigNumber4 operandFour;

		private EventForwarder2.FieldPair extra = new EventForwarder2.FieldPair();

		/// <summary>
		/// Argument order differs from getter order: A_1 is operand one, A_3 (kept in Value) is
		/// operand two, A_4 is operand three, A_5 is operand four, and A_6 and A_7 are the extra
		/// pair.
		/// </summary>
		public MultiPartExpression(BigNumber4 A_0, BigNumber4 A_1, BigNumber4 A_2, BigNumber4 A_3, BigNumber4 A_4, BigNumber4 A_5, BigNumber4 A_6, BigNumber4 A_7) : base(A_0, A_2)
		{
			this.operandOne = null;
			// Value is inherited from ResourceApplier, so GetOperandTwo reads the same slot the
			// base class exposes to other code.
			this.Value = null;
			this.operandThree = null;
			this.operandFour = null;
			this.extra.First = null as BigNumber4;
			this.extra.Second = null as BigNumber4;
			this.operandOne = A_1;
			this.Value = A_3;
			this.operandThree = A_4;
			this.operandFour = A_5;
			this.extra.First = A_6;
			this.extra.Second = A_7;
		}

		static MultiPartExpression()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BigNumber4 GetOperandOne()
		{
			return this.operandOne;
		}

		public BigNumber4 GetOperandTwo()
		{
			return this.Value;
		}

		public BigNumber4 GetOperandThree()
		{
			return this.operandThree;
		}

		public BigNumber4 GetOperandFour()
		{
			return this.operandFour;
		}

		public BigNumber4 GetExtraLeft()
		{
			return this.extra.First as BigNumber4;
		}

		public BigNumber4 GetExtraRight()
		{
			return this.extra.Second as BigNumber4;
		}
	}
}

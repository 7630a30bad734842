/*
 * Wraps two BigNumber4 operands as a SqlNode, storing the left one inside a
 * TemplateWriter.ContextHolder and reading it back with an as-cast, and storing the right one in a
 * plain field.
 */
namespace DataAccess
{
	internal sealed class BinaryExpression : SqlNode
	{
		private BigNumber4 right;

		private TemplateWriter.ContextHolder context = new TemplateWriter.ContextHolder();

		public BinaryExpression(BigNumber4 A_0, BigNumber4 A_1)
		{
			this.context.Context = null as BigNumber4;
			this.right = null;
			this.context.Context = A_0 as BigNumber4;
			this.right = A_1;
		}

		static BinaryExpression()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public BigNumber4 GetLeft()
		{
			return this.context.Context as BigNumber4;
		}

		public BigNumber4 GetRight()
		{
			return this.right;
		}
	}
}

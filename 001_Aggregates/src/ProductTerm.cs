/*
 * Keeps an integer Product, starting at 1, which each multiply method either scales by A of
 * another term or leaves to l, depending on whether the two products match or this one is still 1.
 */
namespace Aggregates
{
	internal sealed class ProductTerm : Term
	{

		internal ProductTerm()
		{
		}

		internal ProductTerm(int a) : base(a)
		{
		}

		internal void MultiplySame(ProductTerm a)
		{
			if (this.Product == a.Product)
			{
				this.l(a);
			}
			else
			{
				this.Product *= this.A(a);
			}
		}

		internal void MultiplyByOperand(Term a)
		{
			if (this.Product == 1)
			{
				this.l(a);
			}
			else
			{
				this.Product *= this.A(a);
			}
		}

		/// <summary>
		/// Reverses MultiplySame's branches: here equal products are multiplied and unequal ones go
		/// to l.
		/// </summary>
		internal void MultiplyInverted(ProductTerm a)
		{
			if (this.Product == a.Product)
			{
				this.Product *= this.A(a);
			}
			else
			{
				this.l(a);
			}
		}

		public override string ToString()
		{
			TermFormatter formatter = new TermFormatter(this, this.Product);
			return formatter.ToString();
		}

		internal int Product = 1;
	}
}

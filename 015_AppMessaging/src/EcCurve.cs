namespace App.Messaging
{
	/// <summary>
	/// A point of an elliptic curve in affine coordinates: GetX() is x, GetY() is y.
	/// </summary>
	internal sealed class EcCurve
	{
		private readonly BigNumber2 x;
		private readonly BigNumber2 yValue;

		public EcCurve(BigNumber2 x, BigNumber2 y)
		{
			this.x = x;
			yValue = y;
		}

		public BigNumber2 GetX()
		{
			return x;
		}

		public BigNumber2 GetY()
		{
			return yValue;
		}
	}
}

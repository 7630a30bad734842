namespace App.Messaging
{
	/// <summary>
	/// The values of a DSA private key: x and the domain parameters p, q and g.
	/// </summary>
	internal sealed class DsaKeyParameters2 : KeyParameters
	{
		public readonly BigNumber2 X;
		public readonly DsaParameterSet Parameters;

		public DsaKeyParameters2(BigNumber2 x, BigNumber2 p, BigNumber2 q, BigNumber2 g)
		{
			X = x;
			Parameters = new DsaParameterSet(p, q, g);
		}
	}
}

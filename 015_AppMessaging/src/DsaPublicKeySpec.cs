namespace App.Messaging
{
	/// <summary>
	/// The values of a DSA public key: y and the domain parameters p, q and g.
	/// </summary>
	internal sealed class DsaPublicKeySpec : KeyParameters
	{
		public readonly BigNumber2 Y;
		public readonly DsaParameterSet Parameters;

		public DsaPublicKeySpec(BigNumber2 y, BigNumber2 p, BigNumber2 q, BigNumber2 g)
		{
			Y = y;
			Parameters = new DsaParameterSet(p, q, g);
		}
	}
}

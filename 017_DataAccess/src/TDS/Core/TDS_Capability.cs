namespace TDS.Core
{
	/// <summary>
	/// One entry of a CAPABILITY token: the kind (request or response capabilities) and its bit
	/// mask.
	/// </summary>
	public sealed class TDS_Capability
	{
		public readonly byte Type;
		public readonly byte[] Mask;

		public TDS_Capability(byte type, byte[] mask)
		{
			Type = type;
			Mask = mask;
		}
	}
}

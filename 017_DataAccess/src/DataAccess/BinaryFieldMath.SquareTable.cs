namespace DataAccess
{
	internal sealed partial class BinaryFieldMath
	{
		static BinaryFieldMath()
		{
			QueryNormalizer2.RegisterResourceResolver();
			squareTable = new uint[256];
			for (int i = 0; i < 256; i++)
			{
				uint spread = 0u;
				for (int bit = 0; bit < 8; bit++)
				{
					// Bit k moves to bit 2k, so 5 becomes 17.
					spread |= (uint)((i >> bit) & 1) << (bit * 2);
				}
				squareTable[i] = spread;
			}
		}
	}
}

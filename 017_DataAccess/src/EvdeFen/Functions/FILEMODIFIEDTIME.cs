namespace EvdeFen.Functions
{
	// Only the holder DecryptionTransform keeps its Blowfish P-array (PArray) and one S-box (SBox) in;
	// the FILEMODIFIEDTIME function itself is 015's FileModifiedTime.
	internal class FILEMODIFIEDTIME
	{
		internal struct SubkeyTable
		{
			internal uint[] PArray;
			internal uint[] SBox;
		}
	}
}

namespace EvdeFen.Functions
{
	// Only the holder DecryptionTransform keeps its Blowfish P-array (Ⴃ) and one S-box (Ⴍ) in;
	// the FILEMODIFIEDTIME function itself is 015's FileModifiedTime.
	internal class FILEMODIFIEDTIME
	{
		internal struct SubkeyTable
		{
			internal uint[] Ⴃ;
			internal uint[] Ⴍ;
		}
	}
}

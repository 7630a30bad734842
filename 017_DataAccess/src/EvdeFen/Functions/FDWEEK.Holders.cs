namespace EvdeFen.Functions
{
	internal partial class FDWEEK
	{
		/// <summary>
		/// NCryptKeyStore's options: the native (Native) and length-in-MAC (LengthInMac, UsePrefix) switches, the cipher kind,
		/// key size and IV of its encryption, the verify-only and locked states, the machine key and transform
		/// flags. A struct, as the store reads it without creating it.
		/// </summary>
		internal struct KeyParameters
		{
			internal bool Native;

			internal bool LengthInMac;

			internal int CipherKind;

			internal bool UsePrefix;

			internal byte[] InitVector;

			internal bool IsVerifyOnly;

			internal bool Locked;

			internal int KeySize;

			internal bool UseMachineKey;

			internal bool TransformFlag;
		}
	}
}

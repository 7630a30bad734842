namespace prirolor
{
	/// <summary>
	/// The outer type of a holder the obfuscator moved here.
	/// </summary>
	public sealed partial class DriverInfo
	{
		/// <summary>
		/// The cipher names CryptoAlgorithmFactory2 lists (GetCipherNames).
		/// </summary>
		internal sealed class CipherNameList
		{
			internal System.Collections.ArrayList Names;
		}
	}
}

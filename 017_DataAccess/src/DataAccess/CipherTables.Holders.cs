namespace DataAccess
{
	internal sealed partial class CipherTables
	{
		/// <summary>
		/// Two of the Blowfish decryptor's key tables: the 18-entry P array and the third S-box
		/// (BlowfishDecryptor keeps the others itself).
		/// </summary>
		internal sealed class BlowfishTables
		{
			internal uint[] PArray;
			internal uint[] SBox2;
		}
	}
}

namespace DataAccess
{
	internal static class ScriptLanguageService
	{
		internal static void ConfigureCipher<T0>(T0 algorithm, System.Security.Cryptography.CipherMode mode, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.Mode = mode;
		}
	}
}

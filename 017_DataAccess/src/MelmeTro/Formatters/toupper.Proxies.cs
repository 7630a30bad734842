namespace MelmeTro.Formatters
{
	partial class toupper
	{
		internal static void ResetHash<T0>(T0 hash, int key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			hash.Initialize();
		}

		internal static void InitializeHash<T0>(T0 hash, int key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			hash.Initialize();
		}

		internal static void Initialize<T0>(T0 hash, int key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			hash.Initialize();
		}

		internal static void ResetAlgorithm<T0>(T0 hash, int key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			hash.Initialize();
		}

		internal static void Apply<T0>(T0 hash, int key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			hash.Initialize();
		}
	}
}

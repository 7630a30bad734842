namespace nsoftware.IPWorksSSH
{
	internal static class ESExec
	{
		internal static System.Security.Cryptography.ICryptoTransform CreateEncryptor<T0>(T0 algorithm, byte[] key, byte[] iv, int key1, char key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.CreateEncryptor(key, iv);
		}

		internal static string ConcatAll(string[] values, int key1, int key2)
		{
			return string.Concat(values);
		}

		internal static string JoinAll(string[] values, int key1, int key2)
		{
			return string.Concat(values);
		}

		internal static string Concat(string[] values, int key1, int key2)
		{
			return string.Concat(values);
		}

		internal static string ConcatStrings(string[] values, int key1, int key2)
		{
			return string.Concat(values);
		}

		internal static string ConcatValues(string[] values, int key1, int key2)
		{
			return string.Concat(values);
		}

		internal static string JoinStrings(string[] values, int key1, int key2)
		{
			return string.Concat(values);
		}
	}
}

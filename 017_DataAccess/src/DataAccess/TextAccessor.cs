namespace DataAccess
{
	internal static class TextAccessor
	{
		internal static void ImportParameters<T0>(T0 dsa, System.Security.Cryptography.DSAParameters parameters, int key1, char key2) where T0 : System.Security.Cryptography.DSA
		{
			dsa.ImportParameters(parameters);
		}
	}
}

namespace EvdeFen.Functions
{
	partial class TAN
	{
		internal static void ImportKey<T0>(T0 rsa, System.Security.Cryptography.RSAParameters parameters, int key1, int key2) where T0 : System.Security.Cryptography.RSA
		{
			rsa.ImportParameters(parameters);
		}
	}
}

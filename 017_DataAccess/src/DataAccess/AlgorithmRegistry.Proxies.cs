namespace DataAccess
{
	partial class AlgorithmRegistry
	{
		internal static System.Security.Cryptography.DSAParameters ExportDsaParameters<T0>(T0 dsa, bool includePrivateParameters, int key1, int key2) where T0 : System.Security.Cryptography.DSA
		{
			return dsa.ExportParameters(includePrivateParameters);
		}
	}
}

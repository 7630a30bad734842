namespace MelmeTro.core
{
	partial class SQLBrokerPrivilegeInfo
	{
		internal static byte[] GetKeyValue<T0>(T0 algorithm, char key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.Key;
		}
	}
}

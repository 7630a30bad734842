namespace MelmeTro.Formatters
{
	partial class yuibutton
	{
		internal static void SetScopeId<T0>(T0 address, long scopeId, int key1, int key2) where T0 : System.Net.IPAddress
		{
			address.ScopeId = scopeId;
		}
	}
}

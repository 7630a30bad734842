namespace DataAccess
{
	// The proxy of QueryWriter (QueryWriter.cs, left out of the build) that CredentialDecoder and
	// ProviderFactoryHelper call.
	internal sealed partial class QueryWriter
	{
		/// <summary>
		/// The selector is (key XOR keyChar) minus 25: 0 means prefix match, 1 means equality, and
		/// any other value returns true.
		/// </summary>
		internal static bool MatchesString<T0, T1>(T0 value, T1 other, System.StringComparison comparison, int key, char keyChar) where T0 : class where T1 : class
		{
			bool result;

			switch ((key ^ keyChar) - 25)
			{
				case 0:
					result = ((string)(object)value).StartsWith((string)(object)other, comparison);
					break;
				case 1:
					result = string.Equals((string)(object)value, (string)(object)other, comparison);
					break;
				default:
					result = true;
					break;
			}

			return result;
		}
	}
}

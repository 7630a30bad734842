namespace DataAccess
{
	internal static class TrailerFilter
	{
		internal static bool MatchesCode<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return object.ReferenceEquals(a, b);
		}
	}
}

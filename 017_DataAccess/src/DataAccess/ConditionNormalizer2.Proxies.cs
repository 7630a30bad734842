namespace DataAccess
{
	partial class ConditionNormalizer2
	{
		internal static string ConcatOrReplace<T0, T1, T2>(T0 a, T1 b, T2 c, char key1, int key2) where T0 : class where T1 : class where T2 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c);
		}
	}
}

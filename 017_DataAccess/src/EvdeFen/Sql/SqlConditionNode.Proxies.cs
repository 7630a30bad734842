namespace EvdeFen.Sql
{
	partial class SqlConditionNode
	{
		internal static string FormatText<T0, T1, T2, T3>(T1 format, T0 arg0, T2 arg1, T3 arg2, int key1, int key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Format((string)(object)format, arg0, arg1, arg2);
		}
	}
}

namespace DataAccess
{
	partial class RsaSession
	{
		internal static System.Text.RegularExpressions.GroupCollection GetGroups<T0>(T0 match, int key1, int key2) where T0 : class
		{
			return ((System.Text.RegularExpressions.Match)(object)match).Groups;
		}
	}
}

using System.Collections;

namespace DataAccess
{
	/// <summary>
	/// The list-index proxy of the bulk deleter, which ItemList, ObjectFormatter, BitCodec and
	/// DirectoryListingReader call; the deleter itself is left out (README).
	/// </summary>
	internal sealed partial class SqlBulkDeleter
	{
		internal static int FindIndexInList<T0, T1>(T1 list, T0 value, char key, int fallback) where T1 : ArrayList
		{
			if ((key ^ fallback) - 88 == 0)
			{
				return list.IndexOf(value);
			}

			return fallback;
		}
	}
}

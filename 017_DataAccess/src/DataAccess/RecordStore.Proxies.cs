using System;

namespace DataAccess
{
	partial class RecordStore
	{
		internal static bool TryCreateUri<T0>(T0 text, System.UriKind kind, ref System.Uri result, short key1, char key2) where T0 : class
		{
			return Uri.TryCreate((string) (object) text, (System.UriKind) kind, out result);
		}

		internal static string GetEnumName<T0, T1>(T0 enumType, T1 value, int key1, short key2) where T0 : System.Type
		{
			return Enum.GetName((System.Type) enumType, (object) value);
		}
	}
}

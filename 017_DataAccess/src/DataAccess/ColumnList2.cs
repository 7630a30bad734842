/*
 * Wraps an array of column definitions and gives bounds-checked access by index, throwing a
 * protocol exception that carries the rejected index. Two static helpers sit beside it: one
 * returns an encoding's byte count for a string, the other sets a rectangle's X through a ref.
 */
using System.Text;
using System.Drawing;
using System.Runtime.CompilerServices;
using EvdeFen.SQLBroker;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ColumnList2 : ItemBase
	{
		private ProjectInstaller.ColumnStore columnStore = new ProjectInstaller.ColumnStore();

		static ColumnList2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ColumnList2(ColumnDefinition[] columns)
		{
			columnStore.Columns = columns;
		}

		public int GetCount()
		{
			int num = columnStore.Columns.Length;
			return num;
		}

		public ColumnDefinition GetColumn(int index)
		{
			// Valid indexes run from 0 to count minus 1, so an empty array rejects every index.
			if (index > -1 && index < GetCount())
			{
				return columnStore.Columns[index];
			}
			throw new MySQL.Core.MySqlProtocolException(3, MySQL.Core.MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(1L, null, 994096890, 3), new object[]
			{
				index
			}));
		}

		internal static int GetEncodedByteCount<T0, T1>(T1 encoding, T0 s, short key, char salt) where T0 : class where T1 : Encoding
		{
			return encoding.GetByteCount((string)(object)s);
		}

		internal static void SetRectangleX(ref Rectangle rect, int x, char key, int salt)
		{
			rect.X = x;
		}
	}
}

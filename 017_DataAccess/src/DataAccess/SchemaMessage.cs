/*
 * Element with tag 2 holding a signed integer of up to four content bytes, decoded into Value
 * after parsing; a static helper fetches connection schema tables.
 */
namespace DataAccess
{
	using System;

	using System.Data;

	internal class SchemaMessage : MessageBase
	{
		internal sealed class StatementHolder
		{
			internal MelmeTro.core.MultipleStatement Statement;

			internal EvdeFen.Sql.IResultSet ResultSet;

			internal StatementHolder()
			{
			}
		}

		internal int Value;

		static SchemaMessage()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public SchemaMessage()
		{
			base.Length = 2;
		}

		public override void WriteTo(ByteBuffer4 buffer)
		{
			buffer.WriteInteger(Value, base.Length);
		}

		protected internal override void OnBeforeWrite()
		{
			if (Count > 4)
			{
				throw new AppException(446, MelmeTro.Formatters.toitalic.DecodeString(991511693, '¡', 5));
			}

			// Sign-extends from the first content byte, then shifts each byte in: for FF 7F, Value
			// starts at -1, stays -1 after FF, then becomes -129.
			Value = (Buffer[0] & 128) != 0 ? -1 : 0;
			for (int i = 0; i < Count; i++)
			{
				Value = (Value << 8 | (Buffer[i] & 255));
			}
		}

		internal static System.Data.DataTable ReadSchema<T0, T1>(T1 connection, T0 collectionName, string[] restrictions, short key, short check) where T0 : class where T1 : System.Data.Common.DbConnection
		{
			// Returns null unless key XOR check is 69.
			if ((key ^ check) - 69 != 0)
			{
				return null;
			}

			return connection.GetSchema((string) (object) collectionName, restrictions);
		}
	}
}

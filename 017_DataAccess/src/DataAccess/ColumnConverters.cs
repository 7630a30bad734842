/*
 * Turns raw column text into typed values or re-formatted strings for a connection. Each converter
 * holds a column description plus two type converters taken from the connection, or a default pair
 * when there is no connection. Create picks a class from the column's data type and sets up cloned
 * converters, then Initialize stores them; ConvertValue reads all three fields. When the requested
 * client type is 16, text is parsed with the server converter and written back as text with the
 * client converter. Otherwise the text is parsed straight to the requested type.
 */
using System.Data.Common;

using Microsoft.VisualBasic.FileIO;


using System.Runtime.CompilerServices;

using System.Net.Security;


using MelmeTro.core;

using EvdeFen.Sql;

using System.ComponentModel;

namespace DataAccess
{
	internal abstract class ColumnConverterBase
	{
		protected internal CoreTypeConverter ObjectConverter;
		protected internal CoreTypeConverter StringConverter;

		protected internal ColumnInfo Column;

		public abstract object ConvertValue(string val, int cliType, int svrType);

		/// <summary>
		/// Note the order: client fills StringConverter, which formats output, and server fills
		/// ObjectConverter, which parses input.
		/// </summary>
		protected internal void Initialize(ColumnInfo info, CoreTypeConverter client, CoreTypeConverter server)
		{
			Column = info;
			StringConverter = client;
			ObjectConverter = server;
		}

		protected ColumnConverterBase()
		{
		}
		
		/// <summary>
		/// With no connection, both lookups return the same default converter. Otherwise the 'as'
		/// cast gives null if the connection's converter is not a CoreTypeConverter.
		/// </summary>
		protected internal static CoreTypeConverter GetClientConverter(ICoreConnection conn)
		{
			if(conn == null)
				return CoreTypeConverter.Default;
			else
				return conn.GetClientTypeConverter() as CoreTypeConverter;
		}

		protected internal static CoreTypeConverter GetServerConverter(ICoreConnection conn)
		{
			if(conn == null)
				return CoreTypeConverter.Default;
			return conn.GetServerTypeConverter() as CoreTypeConverter;
		}
	}

	internal class DateTimeColumnConverter : ColumnConverterBase
	{
		public static DateTimeColumnConverter Create(ICoreConnection conn, ColumnInfo dest)
		{
			CoreTypeConverter client = GetClientConverter(conn);
			CoreTypeConverter server = GetServerConverter(conn);

			// When this connection property is true, empty values map to the year-1 value even for
			// nullable columns.
			bool ms = false;
			if(conn != null)
				ms = conn.GetConnectionPropertyAsBoolean("ODataMillisecondsOffset", false);

			DateTimeColumnConverter mod = null;

			int dType = dest.GetDataType();

			switch(dType)
			{
				case 6:
					mod = new DateTimeColumnConverter();
					if(Utilities.GetValueAsBool(dest.GetExtraInfo("odata:ms"), false))
					{
						// The converter is cloned before the change, so the GMT setting stays with
						// this column and does not alter the converter obtained from the
						// connection.
						server = server.Clone();
						server.SetReportsGMTTime(false);
					}
					break;
				case 5:
					mod = new DateTimeColumnConverter();
					// Cloning keeps these custom formats local to this converter.
					client = client.Clone();
					client.SetDatetimeStringFormat("@!Y-@!n-@!d@!tT@!H:@!i:@!s@!tZ");
					client.SetDateStringFormat("@!Y-@!n-@!d");
					break;
				case 17:
					mod = new DateTimeStringConverter();
					client = client.Clone();
					client.SetDatetimeStringFormat("@!Y-@!n-@!d@!tT@!H:@!i:@!s@!tZ");
					client.SetTimeStringFormat("@!H:@!i:@!s");
					break;
			}

			mod.Initialize(dest, client, server);

			// Example: if the column is not nullable or the property is set, empty input returns
			// 1/1/1 00:00:00. A nullable column without the property returns null.
			if(ms)
				mod.nullRep = dt;
			else if(dest != null)
				mod.nullRep = dest.GetIsNullable() ? null : dt;

			return mod;
		}

		static MIRORELDateTime dt = new MIRORELDateTime(1, 1, 1, 0, 0, 0, 0);
		private MIRORELDateTime nullRep;

		public override object ConvertValue(string val, int cliType, int svrType)
		{
			int dataType = Column.GetDataType();

			// This round trip parses with the column's own data type, then writes the result with
			// the client's string formats.
			if(cliType == 16)
			{
				object retv = ObjectConverter.ConvertToObject(val, dataType, svrType);
				return StringConverter.ConvertToString(retv);
			}

			if(Utilities.IsNullOrEmpty(val))
				return nullRep;

			return ObjectConverter.ConvertToObject(val, cliType, svrType);
		}
	}

	internal sealed partial class DateTimeStringConverter : DateTimeColumnConverter
	{
		/// <summary>
		/// For string output, the format is chosen for each value rather than taken from the client
		/// converter's defaults.
		/// </summary>
		public override object ConvertValue(string val, int cliType, int svrType)
		{
			if(cliType == 16)
			{
				MIRORELDateTime o = (MIRORELDateTime)ObjectConverter.ConvertToObject(val, Column.GetDataType(), svrType);

				object k;
				// A value with 0 milliseconds is written without a fractional part. Positive
				// milliseconds add the fraction.
				if(!(o is MIRORELDateTime) || (o as MIRORELDateTime).GetMillisecond() <= 0)
					k = StringConverter.ConvertToString(o, "@!Y-@!n-@!dT@!H:@!i:@!sZ");
				else
					k = StringConverter.ConvertToString(o, "@!Y-@!n-@!dT@!H:@!i:@!s@!.f@!tZ");

				return k;
			}

			return base.ConvertValue(val, cliType, svrType);
		}

		/// <summary>
		/// Returns only the member's name; the two integer arguments do not change the result.
		/// </summary>
		internal static string GetMemberName<T0>(T0 member, int key1, int key2) where T0 : System.Reflection.MemberInfo
		{
			return member.Name;
		}
	}

	internal sealed class ValueColumnConverter : ColumnConverterBase
	{
		public static ValueColumnConverter Create(ICoreConnection conn, ColumnInfo dest)
		{
			CoreTypeConverter client = GetClientConverter(conn);
			CoreTypeConverter server = GetServerConverter(conn);

			ValueColumnConverter mod = new ValueColumnConverter();
			mod.Initialize(dest, client, server);

			return mod;
		}
	

		public override object ConvertValue(string val, int cliType, int svrType)
		{
			object retv = val;

			if(cliType == 16)
			{
				int dataType = Column.GetDataType();

				// For types 1 and 16 nothing is converted, so the input string comes back exactly
				// as given, including null or empty.
				if(dataType == 1 || dataType == 16)
				{
					return retv;
				}

				object o = ObjectConverter.ConvertToObject(val, dataType, svrType);
				retv = StringConverter.ConvertToString(o);

				return retv;
			}

			// Other targets are parsed directly with the requested client type. Unlike the date
			// converter, empty input gets no substitute value here.
			return ObjectConverter.ConvertToObject(val, cliType, svrType);
		}
	}
}

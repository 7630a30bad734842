/*
 * Converts the text and numeric codes the data layer receives into the enums, constants and
 * structures it works with: operator strings to comparison types, constraint names to constraint
 * flags, data type codes to row-scan type names and ADO.NET types, connection strings to option
 * tables, and cookie strings to request item attributes. Each conversion is a stateless static
 * method on the partial ADOUtil class, so the methods can be called in any order, and several pass
 * straight through to ProviderHelper. The lookups test their candidates in a fixed order, return
 * the first match and fall back to a default when nothing matches.
 */
using System;

namespace MelmeTro.core
{
	public partial class ADOUtil
	{
		/// <summary>
		/// The columns a replication checks for changed rows, the connection's
		/// ReplicateTimeCheckColumns before the provider's defaults (015's
		/// ProviderHelper.GetReplicationCheckColumns).
		/// </summary>
		internal static string[] GetTimeCheckColumns(EvdeFen.Sql.IDataConnection connection, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.ILogger logger)
		{
			return App.Messaging.ProviderHelper.GetReplicationCheckColumns(connection, table, logger);
		}

		/// <summary>
		/// Result of GetTypeDetectionSheme, which returns NONE for the one name it recognises and
		/// ROW_SCAN for anything else.
		/// </summary>
		public enum TypeDetectionScheme
		{
			NONE,
			ROW_SCAN
		}

		public enum CriteriaType
		{
			STRING,
			DATETIME,
			NUMBER,
			BOOLEAN,
			FORMULA,
			COLUMN,
			PSEUDOCOLUMN,
			LIST,
			NULL,
			UNKNOWN
		}

		/// <summary>
		/// The table's columns (015's FindColumns): through the connection's own listing when it is
		/// an EvdeFenConnection, else as the connection lists them.
		/// </summary>
		internal static ColumnCollection GetColumnCollection(EvdeFen.Sql.IDataConnection connection, string catalog, string schema, string table)
		{
			// The as cast yields null for any other connection type, which sends that connection
			// to the generic listing below; the true argument is passed through to the engine's
			// own listing.
			EvdeFenConnection engineConnection = connection as EvdeFenConnection;
			if (engineConnection != null)
				return engineConnection.GetColumnCollection(catalog, schema, table, true);
			return new ColumnCollection(connection.GetColumns(catalog, schema, table));
		}

		/// <summary>
		/// Tests op against each operator name in turn, ignoring case, and returns the first match.
		/// Text that matches none of them, such as an unrecognised operator, yields CUSTOM rather
		/// than an error, so callers must be ready to handle CUSTOM.
		/// </summary>
		public static EvdeFen.Sql.ComparisonType GetComparisonTypeFromString(string op)
		{
			if (Utilities.EqualIgnoreCase(op, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675264713)))
				return EvdeFen.Sql.ComparisonType.EQUAL;
			if (Utilities.EqualIgnoreCase(op, global::DataAccess.ResponseParser.DecodeStringAlternate(1, 333518356, 'ø')))
				return EvdeFen.Sql.ComparisonType.SMALLER_EQUAL;
			if (Utilities.EqualIgnoreCase(op, global::DataAccess.ResponseParser.DecodeStringAlternate(2, 333513745, '¼')))
				return EvdeFen.Sql.ComparisonType.SMALLER;
			if (Utilities.EqualIgnoreCase(op, global::DataAccess.DaemonDataSourceFactory.ResolveName('ô', 5, 1485143583, typeof(global::DataAccess.WebformEventHandler))))
				return EvdeFen.Sql.ComparisonType.BIGGER_EQUAL;
			if (Utilities.EqualIgnoreCase(op, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.direxists), 5, 1094168030)))
				return EvdeFen.Sql.ComparisonType.BIGGER;
			if (Utilities.EqualIgnoreCase(op, TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.ValueResolver), 0, 1094168327)))
				return EvdeFen.Sql.ComparisonType.NOT_EQUAL;
			if (Utilities.EqualIgnoreCase(op, MIMEPart.Ⴃ(null, 8, '¶', 278967318)))
				return EvdeFen.Sql.ComparisonType.LIKE;
			if (Utilities.EqualIgnoreCase(op, MelmeTro.Formatters.toitalic.Ⴃ(991559116, 'Ø', 3)))
				return EvdeFen.Sql.ComparisonType.NOT_IN;
			if (Utilities.EqualIgnoreCase(op, global::DataAccess.ResponseParser.DecodeStringFromTable(7, 851957686, '¨')))
				return EvdeFen.Sql.ComparisonType.CONTAINS;
			if (Utilities.EqualIgnoreCase(op, global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079445596, 6, 8, 5L)))
				return EvdeFen.Sql.ComparisonType.IN;
			if (Utilities.EqualIgnoreCase(op, global::DataAccess.StringResolver.DecodeString(5L, null, 994155545, 4)))
				return EvdeFen.Sql.ComparisonType.IS;
			if (Utilities.EqualIgnoreCase(op, MIMEPart.Ⴃ(null, 2, 'H', 278964179)))
				return EvdeFen.Sql.ComparisonType.IS_NOT;
			return EvdeFen.Sql.ComparisonType.CUSTOM;
		}

		/// <summary>
		/// A null or empty name returns defaultValue without any comparison, as does a name that
		/// matches no constraint, so the caller chooses the fallback. The first twelve names are
		/// compared through KeysEqual, while CREATE_SCHEMA and LOCAL_VIEW_DDL use Equals on the
		/// constant, which for strings is an exact, case-sensitive comparison.
		/// </summary>
		public static uint GetConstraintType(string name, uint defaultValue)
		{
			if (Utilities.IsNullOrEmpty(name))
				return defaultValue;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_ALL, name, '̍', 'ͣ'))
				return ConstraintTypes.ALL;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_DDL, name, 'ƫ', 'ǅ'))
				return ConstraintTypes.DDL;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_INSERT, name, '͈', '̦'))
				return ConstraintTypes.INSERT;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_UPDATE, name, 'Β', 'ϼ'))
				return ConstraintTypes.UPDATE;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_UPSERT, name, 'Ø', '¶'))
				return ConstraintTypes.UPSERT;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_DELETE, name, 'ͭ', '̃'))
				return ConstraintTypes.DELETE;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_EXECUTE, name, 'ȣ', 'ɍ'))
				return ConstraintTypes.EXECUTE;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_REPLICATE, name, 'ɯ', 'ȁ'))
				return ConstraintTypes.REPLICATE;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_CACHE, name, 'ɫ', 'ȅ'))
				return ConstraintTypes.CACHE;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_SYS_CONNECTION_PROPS, name, 'ų', 'ĝ'))
				return ConstraintTypes.SYS_CONNECTION_PROPS;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_SELECTINTO, name, 'p', '\u001E'))
				return ConstraintTypes.SELECTINTO;
			if (global::DataAccess.SmpSessionTable.KeysEqual<string, string>(ConstraintTypes.NAME_LOGGING_TO_FILE, name, '\u0011', '\u007F'))
				return ConstraintTypes.LOGGING_TO_FILE;
			if (ConstraintTypes.NAME_CREATE_SCHEMA.Equals(name))
				return ConstraintTypes.CREATE_SCHEMA;
			if (ConstraintTypes.NAME_LOCAL_VIEW_DDL.Equals(name))
				return ConstraintTypes.LOCAL_VIEW_DDL;
			return defaultValue;
		}

		/// <summary>
		/// Only the codes 11, 8, 6, 5 and 3 map to names of their own. Every other code, including
		/// zero and negatives, gets the single fallback name from the final return: 6 returns its
		/// own entry, while 7 falls through to the fallback.
		/// </summary>
		public static string DataTypeToRowRowScanDataType(int dataType)
		{
			if (dataType == 11)
				return global::DataAccess.DaemonDataSourceFactory.ResolveName('\0', 0, 1485141681, typeof(execmodel.BaseValue.ReversedBoolOperand));
			if (dataType == 8)
				return global::DataAccess.ResponseParser.DecodeStringAlternate(2, 333518552, 'Q');
			if (dataType == 6)
				return global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079457944, 19, 1, 13L);
			// The lookup receives dataType itself, and because this branch runs only when dataType
			// is 5, that argument is always 5 here.
			if (dataType == 5)
				return ConnectionOption.DecodeString(dataType, 1116023041, 0);
			if (dataType == 3)
				return global::DataAccess.StringResolver.DecodeString(14L, null, 994161666, 4);
			return MelmeTro.Formatters.toitalic.Ⴃ(991554491, 'Ï', 0);
		}

		/// <summary>
		/// Only one name, compared ignoring case, selects NONE; any other value, including null or
		/// a misspelt name, falls back to ROW_SCAN.
		/// </summary>
		public static ADOUtil.TypeDetectionScheme GetTypeDetectionSheme(string typeDetectionScheme)
		{
			if (Utilities.EqualIgnoreCase(typeDetectionScheme, global::DataAccess.ResponseParser.DecodeStringFromTable(7, 851951743, '7')))
				return ADOUtil.TypeDetectionScheme.NONE;
			return ADOUtil.TypeDetectionScheme.ROW_SCAN;
		}

		/// <summary>
		/// The ADO.NET type of a data type code: 015's ProviderHelper.ToDbTypeFromCode.
		/// </summary>
		public static System.Data.DbType JavaTypeToNativeType(int dataType)
		{
			return App.Messaging.ProviderHelper.ToDbTypeFromCode(dataType);
		}

		/// <summary>
		/// The parameter of a name, with or without its leading @, ignoring case; null when none:
		/// 015's ProviderHelper.FindParameterByName.
		/// </summary>
		public static EvdeFen.Sql.QueryParameter FindParamByName(EvdeFen.Sql.QueryParameterCollection parameters, string name)
		{
			return App.Messaging.ProviderHelper.FindParameterByName(parameters, name);
		}

		/// <summary>
		/// The options of a connection string by their property key (lower case, no spaces); a later
		/// option of the same key replaces an earlier one.
		/// </summary>
		public static j2cs.JavaHashtable ParseConnectionString(string connectionString)
		{
			j2cs.JavaHashtable props = new j2cs.JavaHashtable();
			ConnectionStringParser parser = new ConnectionStringParser(connectionString);
			ConnectionOption option;
			// Next hands back one option per call and null once the string is used up, so the loop
			// stops at the first null.
			while ((option = parser.Next()) != null)
			{
				props.Put(option.Key, option.Value);
			}
			return props;
		}

		/// <summary>
		/// The cookies of a "name=value; name2=value2" connection property on the request item,
		/// each pair at the position of its segment, as "name#position" from 1 (015's
		/// ProviderHelper.WriteCookies on an item): a segment without '=' is skipped but uses up its
		/// position, a trailing '=' gives an empty value.
		/// </summary>
		private static void GetCookies(string cookies, MIRORELItem item)
		{
			// Splitting "a=1; b; c=" gives three segments: "a=1" sets cookiename#1 to a and
			// cookievalue#1 to 1, " b" has no '=' and is skipped, and " c=" sets cookiename#3 to c
			// with an empty cookievalue#3.
			string[] parts = App.Messaging.StringUtil.Split(cookies, ';');
			for (int i = 0; i < parts.Length; i++)
			{
				// Trim removes the space that usually follows each ';', so that space does not
				// become part of the cookie name.
				string part = parts[i].Trim();
				// IndexOf finds the first '=', so for "t=x=y" the name is t and the value keeps
				// "x=y" intact.
				int equals = part.IndexOf('=');
				if (equals > -1)
				{
					// Uses i + 1 so that positions start at 1. A skipped segment still advances i,
					// which leaves a gap in the numbering.
					item.SetAttr("cookiename#" + (i + 1), part.Substring(0, equals));
					item.SetAttr("cookievalue#" + (i + 1), part.Substring(equals + 1));
				}
			}
		}
	}
}

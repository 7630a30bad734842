/*
 * Static helpers called by a data provider's command and metadata code. They translate between
 * type names, .NET types, DbType values and integer data-type codes, and copy connection
 * properties onto a request item for the HTTP layer. They also walk parsed SQL condition trees to
 * pull out column values, IN lists and filter text, bind or inline query parameters, emit an XML
 * table script from table and column metadata, and remap column-name indexes between names and
 * aliases. The only shared state is TypeMap, which the static constructor fills and the rest of
 * the class only reads. Several families of overloads end in one core method, such as
 * FetchColumns, FetchProcedureParameters, BuildTableXmlCore and ReplaceTokensCore, so behavior
 * changes belong in that core method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EvdeFen.Sql;
using StatementType = EvdeFen.Sql.StatementType;
using System.Runtime.CompilerServices;

namespace App.Messaging
{
	internal class ProviderHelper
	{
		/// <summary>
		/// The kind of operand a column descriptor holds after the Apply*Metadata methods run.
		/// ApplyCriteriaMetadata treats None on either descriptor as not filled in and reports
		/// failure, so None must stay the marker for an unset view.
		/// </summary>
		public enum ValueKind
		{
			String,
			DateTime,
			Number,
			Boolean,
			Time,
			Column,
			Raw,
			List,
			Null,
			None
		}

		/// <summary>
		/// Same text as the first subfolder BuildTempCsvPath creates under the documents folder,
		/// although that method passes its own literal rather than this constant.
		/// </summary>
		public const string FolderName = "EvdeFen";

		/// <summary>
		/// Lookup from a lower-case type name, including xs: prefixed schema names, to a .NET type.
		/// Keys must be lower case because ResolveType lowercases its input before the lookup.
		/// </summary>
		private static Dictionary<string, Type> TypeMap;

		/// <summary>
		/// Runs once before the class is first used. Every accepted alias of a type must be added
		/// here; for example, adding "xs:short" here is what would let ResolveType return a type
		/// for it instead of falling back.
		/// </summary>
		static ProviderHelper()
		{
			TypeMap = new Dictionary<string, Type>();
			TypeMap["string"] = typeof(string);
			TypeMap["int"] = typeof(int);
			TypeMap["int16"] = typeof(int);
			TypeMap["xs:int"] = typeof(int);
			TypeMap["integer"] = typeof(int);
			TypeMap["xs:integer"] = typeof(int);
			TypeMap["int32"] = typeof(int);
			TypeMap["long"] = typeof(long);
			TypeMap["xs:long"] = typeof(long);
			TypeMap["int64"] = typeof(long);
			TypeMap["bool"] = typeof(bool);
			TypeMap["xs:bool"] = typeof(bool);
			TypeMap["boolean"] = typeof(bool);
			TypeMap["xs:boolean"] = typeof(bool);
			TypeMap["datetime"] = typeof(DateTime);
			TypeMap["xs:datetime"] = typeof(DateTime);
			TypeMap["date"] = typeof(DateTime);
			TypeMap["xs:date"] = typeof(DateTime);
			TypeMap["decimal"] = typeof(decimal);
			TypeMap["xs:decimal"] = typeof(decimal);
			TypeMap["time"] = typeof(TimeSpan);
			TypeMap["xs:time"] = typeof(TimeSpan);
			TypeMap["double"] = typeof(double);
			TypeMap["xs:double"] = typeof(double);
			TypeMap["object"] = typeof(object);
			TypeMap["type"] = typeof(Type);
		}

		/// <summary>
		/// Maps a .NET type to the DbType that describes it by switching on Type.GetTypeCode. A
		/// null type yields TypeCode.Empty and so the exception, as does any type code with no case
		/// here, such as TypeCode.Char.
		/// </summary>
		public static DbType ToDbType(Type type)
		{
			// TimeSpan has to be tested before the switch because its type code is Object, which
			// would otherwise map to DbType.Object instead of DbType.Time.
			if (type == typeof(TimeSpan))
			{
				return DbType.Time;
			}
    		switch (Type.GetTypeCode(type))
    		{
		    case TypeCode.SByte:
			    return DbType.SByte;
		    case TypeCode.UInt16:
			    return DbType.UInt16;
		    case TypeCode.UInt32:
			    return DbType.UInt32;
		    case TypeCode.UInt64:
			    return DbType.UInt64;
		    // Any other non-primitive type, for example Guid or byte[], also has type code Object
		    // and lands here.
		    case TypeCode.Object:
			    return DbType.Object;
		    case TypeCode.DBNull:
			    return DbType.Object;
		    case TypeCode.Boolean:
			    return DbType.Boolean;
		    case TypeCode.Byte:
			    return DbType.Byte;
		    case TypeCode.Int16:
			    return DbType.Int16;
		    case TypeCode.Int32:
			    return DbType.Int32;
		    case TypeCode.Int64:
			    return DbType.Int64;
		    case TypeCode.Single:
			    return DbType.Single;
		    case TypeCode.Double:
			    return DbType.Double;
		    case TypeCode.Decimal:
			    return DbType.Decimal;
		    case TypeCode.DateTime:
			    return DbType.DateTime;
		    case TypeCode.String:
			    return DbType.String;
		    case TypeCode.Empty:
		    default:
			    throw new SystemException(ErrorFactory2.Format("Invalid data type", Array.Empty<object>()));
		    }
		}

		/// <summary>
		/// Variant of ResolveType that never returns null, because unknown names resolve to string.
		/// </summary>
		public static Type ResolveTypeOrString(string typeName)
		{
			return ResolveType(typeName, false);
		}

		/// <summary>
		/// Resolves a type name in three steps: empty input gives string, then a case-insensitive
		/// TypeMap lookup, then Type.GetType on the name as written. For example, "XS:DateTime"
		/// hits the map as "xs:datetime", while "System.Guid" is not in the map but is found by
		/// Type.GetType. Only when both lookups miss does returnNullIfUnknown choose between null
		/// and string.
		/// </summary>
		public static Type ResolveType(string typeName, bool returnNullIfUnknown)
		{
			// Null and empty names give string even when returnNullIfUnknown is true.
			if (string.IsNullOrEmpty(typeName))
			{
				return typeof(string);
			}
			string key = typeName.ToLower();
			Type type = TypeMap.ContainsKey(key) ? TypeMap[key] : null;
			if (type != null)
			{
				return type;
			}
			// Type.GetType can throw on malformed names; such failures are treated the same as a
			// name that was not found.
			try
			{
				// Uses the original casing, since Type.GetType matches names case-sensitively by
				// default.
				type = Type.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}
			catch
			{
			}
			if (!returnNullIfUnknown)
			{
				return typeof(string);
			}
			return null;
		}

		/// <summary>
		/// Converts a DbType into the short type name used elsewhere by the provider. Any DbType
		/// not listed, including String, Guid and Date, yields "string". Names such as "datetime"
		/// and "decimal" are TypeMap keys and resolve back through ResolveType, while "uint",
		/// "ulong" and "float" are not keys there.
		/// </summary>
		public static string DbTypeToName(DbType type)
		{
    		switch (type)
    		{
		    case DbType.SByte:
			    return "int";
		    case DbType.UInt16:
			    return "uint";
		    case DbType.UInt32:
			    return "uint";
		    case DbType.UInt64:
			    return "ulong";
		    case DbType.Boolean:
			    return "boolean";
		    case DbType.Byte:
			    return "uint";
		    case DbType.Int16:
			    return "int";
		    case DbType.Int32:
			    return "int";
		    case DbType.Int64:
			    return "long";
		    case DbType.Single:
			    return "float";
		    case DbType.Double:
			    return "double";
		    case DbType.Decimal:
			    return "decimal";
		    case DbType.DateTime:
			    return "datetime";
		    case DbType.Time:
			    return "time";
		    default:
			    return "string";
		    }
		}

		/// <summary>
		/// A plain numeric cast; no check is made that the integer is a defined CommandBehavior
		/// flag combination.
		/// </summary>
		public static CommandBehavior ToCommandBehavior(int value)
		{
			return (CommandBehavior)value;
		}

		public static int CommandBehaviorToInt(CommandBehavior behavior)
		{
			return (int)behavior;
		}

		/// <summary>
		/// Accepts "1", "y", "yes" and "true" after trimming and lower-casing, so " Yes " is true.
		/// Every other value, including "on", "0", null and empty text, is false.
		/// </summary>
		public static bool ParseBoolean(string value)
		{
			if (value == null || value.Length <= 0)
			{
				return false;
			}
			value = value.Trim().ToLower();
			if (value.Equals("1") || value.Equals("y") || value.Equals("yes") || value.Equals("true"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads key/value pairs with ConnectionStringParser into a PropertyMap. A repeated key
		/// keeps the value read first, pairs without a key are dropped, and a key with no value is
		/// stored as an empty string.
		/// </summary>
		public static PropertyMap ParseNameValues(string text)
		{
			PropertyMap values = new PropertyMap();
			ConnectionStringParser parser = new ConnectionStringParser(text);
			ConnectionStringPair pair;
			while ((pair = parser.ReadNextPair()) != null)
			{
				if (pair.Key != null && !values.ContainsKey(pair.Key))
				{
					values.Put(pair.Key, (pair.Value == null) ? "" : pair.Value);
				}
			}
			return values;
		}

		/// <summary>
		/// Copies connection settings onto the request item as attributes, mostly one-to-one and
		/// only when the property is non-empty. Some are renamed (FirewallServer becomes
		/// firewall_server) or upper-cased. It also expands intconfig-prefixed properties, the
		/// cookies string and the custom header block into repeated entries. It finishes by
		/// recording the names of secret settings.
		/// </summary>
		public static void BuildHttpOptions(DataRow2 item, IDataConnection connection)
		{
			// Set first as a default so that the UseHTTPKeepAlive property copied further down can
			// overwrite it; moving this line below that copy would discard the user's setting.
			item.SetAttributeValue("usehttpkeepalive", "true");
			// Identifies the user connection; GetQueryIdentifier and ClearConnectionCache build
			// their keys from the same _userconnection property.
			item.SetAttributeValue("connectionid", connection.GetConnectionProperty("_userconnection"));
			// Only ConnectionBase exposes GetDefaultSchema, so other connections get no pool key
			// attribute.
			if (connection is ConnectionBase)
			{
				item.SetAttributeValue("connectionpoolkey", ((ConnectionBase)connection).GetDefaultSchema());
			}
			// The option is unboxed as an int, so whatever sets HttpInBufferSize must store an
			// int; a different boxed numeric type would throw InvalidCastException here.
			if (connection.GetDbOption(DbOptions.HttpInBufferSize) != null)
			{
				item.SetAttributeValue("HttpInBufferSize", ((int)connection.GetDbOption(DbOptions.HttpInBufferSize)).ToString());
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SSLCert")))
			{
				item.SetAttributeValue("SSLCert", connection.GetConnectionProperty("SSLCert"));
			}
			// Runs after the SSLCert copy and writes the same attribute, so when both properties
			// are set the SSLServerCert value is the one left on the item.
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SSLServerCert")))
			{
				item.SetAttributeValue("SSLCert", connection.GetConnectionProperty("SSLServerCert"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("Logfile")))
			{
				item.SetAttributeValue("Logfile", connection.GetConnectionProperty("Logfile"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("Verbosity")))
			{
				item.SetAttributeValue("Verbosity", connection.GetConnectionProperty("Verbosity"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("FirewallServer")))
			{
				item.SetAttributeValue("firewall_server", connection.GetConnectionProperty("FirewallServer"));
			}
			string firewallType = connection.GetConnectionProperty("FirewallType");
			// "NONE" in any casing means no firewall, so no firewall_type attribute is written.
			// Other values are upper-cased, so "socks5" becomes "SOCKS5".
			if (!StringUtil.IsNullOrEmpty(firewallType) && !firewallType.ToUpper().Equals("NONE"))
			{
				item.SetAttributeValue("firewall_type", firewallType.ToUpper());
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("FirewallUser")))
			{
				item.SetAttributeValue("firewall_user", connection.GetConnectionProperty("FirewallUser"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("FirewallPassword")))
			{
				item.SetAttributeValue("firewall_password", connection.GetConnectionProperty("FirewallPassword"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("FirewallPort")))
			{
				item.SetAttributeValue("firewall_port", connection.GetConnectionProperty("FirewallPort"));
			}
			// Auto-detect and auth-scheme values are upper-cased before being passed on; the other
			// proxy settings are copied verbatim.
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyAutoDetect")))
			{
				item.SetAttributeValue("proxy_auto", connection.GetConnectionProperty("ProxyAutoDetect")
					.ToUpper());
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyAuthScheme")))
			{
				item.SetAttributeValue("proxy_authscheme", connection.GetConnectionProperty("ProxyAuthScheme")
					.ToUpper());
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxySSLType")))
			{
				item.SetAttributeValue("proxy_ssltype", connection.GetConnectionProperty("ProxySSLType"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyServer")))
			{
				item.SetAttributeValue("proxy_server", connection.GetConnectionProperty("ProxyServer"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyUser")))
			{
				item.SetAttributeValue("proxy_user", connection.GetConnectionProperty("ProxyUser"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyPassword")))
			{
				item.SetAttributeValue("proxy_password", connection.GetConnectionProperty("ProxyPassword"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyPort")))
			{
				item.SetAttributeValue("proxy_port", connection.GetConnectionProperty("ProxyPort"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ProxyExceptions")))
			{
				item.SetAttributeValue("proxy_exceptions", connection.GetConnectionProperty("ProxyExceptions"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("Timeout")))
			{
				item.SetAttributeValue("timeout", connection.GetConnectionProperty("Timeout"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("HTTPTestFile")))
			{
				item.SetAttributeValue("__httptestfile", connection.GetConnectionProperty("HTTPTestFile"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("GenerateHTTPTestFile")))
			{
				item.SetAttributeValue("__genhttptestfile", connection.GetConnectionProperty("GenerateHTTPTestFile"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("GenerateHTTPTestFileParams")))
			{
				item.SetAttributeValue("__genhttptestfileparams", connection.GetConnectionProperty("GenerateHTTPTestFileParams"));
			}
			// The UseHTTPLight property is passed on under the attribute name UsePlatformHTTP.
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("UseHTTPLight")))
			{
				item.SetAttributeValue("UsePlatformHTTP", connection.GetConnectionProperty("UseHTTPLight"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("UseManagedSecurityAPI")))
			{
				item.SetAttributeValue("usemanagedsecurityapi", connection.GetConnectionProperty("UseManagedSecurityAPI"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("UseInternalSecurityAPI")))
			{
				item.SetAttributeValue("useinternalsecurityapi", connection.GetConnectionProperty("UseInternalSecurityAPI"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("UseHTTPKeepAlive")))
			{
				item.SetAttributeValue("usehttpkeepalive", connection.GetConnectionProperty("UseHTTPKeepAlive"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("RecordToFile")))
			{
				item.SetAttributeValue("recordtofile", connection.GetConnectionProperty("RecordToFile"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("kerberosspn")))
			{
				item.SetAttributeValue("kerberosspn", connection.GetConnectionProperty("kerberosspn"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("kerberostoken")))
			{
				item.SetAttributeValue("kerberostoken", connection.GetConnectionProperty("kerberostoken"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("kerberoskeytabfile")))
			{
				item.SetAttributeValue("kerberoskeytabfile", connection.GetConnectionProperty("kerberoskeytabfile"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("KerberosKDC")))
			{
				item.SetAttributeValue("KerberosKDC", connection.GetConnectionProperty("KerberosKDC"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthTokenLeaseTime")))
			{
				item.SetAttributeValue("OAuthTokenLeaseTime", connection.GetConnectionProperty("OAuthTokenLeaseTime"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SSLClientCertType")))
			{
				item.SetAttributeValue("SSLClientCertType", connection.GetConnectionProperty("SSLClientCertType"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SSLClientCert")))
			{
				item.SetAttributeValue("SSLClientCert", connection.GetConnectionProperty("SSLClientCert"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SSLClientCertPassword")))
			{
				item.SetAttributeValue("SSLClientCertPassword", connection.GetConnectionProperty("SSLClientCertPassword"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SSLClientCertSubject")))
			{
				item.SetAttributeValue("SSLClientCertSubject", connection.GetConnectionProperty("SSLClientCertSubject"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("SupportEnhancedSQL")))
			{
				item.SetAttributeValue("SupportEnhancedSQL", connection.GetConnectionProperty("SupportEnhancedSQL"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ReturnCatalog")))
			{
				item.SetAttributeValue("ReturnCatalog", connection.GetConnectionProperty("ReturnCatalog"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("ReturnSchema")))
			{
				item.SetAttributeValue("ReturnSchema", connection.GetConnectionProperty("ReturnSchema"));
			}
			// The cookie string is split into indexed cookiename and cookievalue entries by
			// WriteCookies rather than copied as one attribute.
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("cookies")))
			{
				WriteCookies(connection.GetConnectionProperty("cookies"), item);
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OEMOAuthSuccess")))
			{
				item.SetAttributeValue("OEMOAuthSuccess", connection.GetConnectionProperty("OEMOAuthSuccess"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OEMOAuthFailure")))
			{
				item.SetAttributeValue("OEMOAuthFailure", connection.GetConnectionProperty("OEMOAuthFailure"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("UserAgent")))
			{
				item.SetAttributeValue("UserAgent", connection.GetConnectionProperty("UserAgent"));
			}
			// Every property whose name begins with the lower-case text "intconfig" is forwarded
			// as an internalconfig# entry of the form name=value, with the prefix removed. For
			// example, "intconfigretries" with value 3 becomes "retries=3". The StartsWith test is
			// case-sensitive.
			using (ItemEnumerator2<string> names = connection.ListConnectionPropertyNames().Iterate())
			{
				while (names.MoveNext())
				{
					string name = names.CurrentItem;
					if (!name.StartsWith("intconfig"))
					{
						continue;
					}
					// "IntConfig" is used only for its length, nine characters, which equals the
					// length of the prefix tested above.
					string configName = StringHelper.Substring(name, "IntConfig".Length);
					string configValue = connection.GetConnectionProperty(name);
					if (!StringUtil.IsNullOrEmpty(configName) && !StringUtil.IsNullOrEmpty(configValue))
					{
						item.SetAttributeValue("internalconfig#", configName + "=" + configValue);
						continue;
					}
					// A prefix-only name such as "intconfig", or an empty value, aborts the whole
					// build with a connection exception.
					throw new MirorelException("Connection Exception", "Internal config name and value cannot be empty.");
				}
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("RetryStatusCodes")))
			{
				item.SetAttributeValue("RetryStatusCodes", connection.GetConnectionProperty("RetryStatusCodes"));
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("customheaders")))
			{
				// The customheaders property holds one header per line; carriage returns are
				// stripped so CRLF and LF input behave alike.
				string[] headers = StringUtil.Split(connection.GetConnectionProperty("customheaders"), '\n');
				for (int i = 0; i < headers.Length; i++)
				{
					headers[i] = headers[i].Replace("\r", "");
					int colon = headers[i].IndexOf(':');
					// A header is kept only when the colon is not the first character and
					// something follows it, so ":x" and "X-Id:" are both skipped. Name and value
					// are written as a header:name# and header:value# pair, one pair per kept
					// line, in order.
					if (colon > 0 && headers[i].Length > colon + 1)
					{
						item.SetAttributeValue("header:name#", headers[i].Substring(0, colon));
						// Exactly one space after the colon is dropped: "X-Id: 42" gives the value
						// "42", but "X-Id:  42" keeps " 42".
						if (headers[i][colon + 1] == ' ')
						{
							colon++;
						}
						item.SetAttributeValue("header:value#", headers[i].Substring(colon + 1));
					}
				}
			}
			if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("customurlparams")))
			{
				item.SetAttributeValue("customurlparams", connection.GetConnectionProperty("customurlparams"));
			}
			// Joins all secret setting names with commas, so names A and B give "A,B"; the
			// attribute is written even when the list is empty.
			TextBuilder builder = new TextBuilder();
			foreach (string secretName in ProviderConfig.GetSecretSettingNames())
			{
				if (builder.Length > 0)
				{
					builder.Append(",");
				}
				builder.Append(secretName);
			}
			item.SetAttributeValue("sensitiveurlparams", builder.ToString());
		}

		/// <summary>
		/// Splits a cookie header on ';', trims each part, and writes the name and value at the
		/// part's position in the split. Parts without '=' are skipped but still use up a position,
		/// so "a=1; c; b=2" writes a at index 0 and b at index 2. Only the first '=' separates, so
		/// "x=a=b" gives the value "a=b".
		/// </summary>
		public static void WriteCookies(string cookies, DataRow2 item)
		{
			string[] parts = StringUtil.Split(cookies, ';');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				if (part.IndexOf('=') > -1)
				{
					string name = StringHelper.Substring(part, 0, part.IndexOf('='));
					string value = "";
					// Guards the substring so that "b=" yields an empty value rather than reading
					// past the end.
					if (part.IndexOf('=') < part.Length - 1)
					{
						value = StringHelper.Substring(part, part.IndexOf('=') + 1);
					}
					WriteCookieAt(item, name, value, i);
				}
			}
		}

		/// <summary>
		/// Adds one cookie through the name#-style attributes instead of at a fixed index.
		/// </summary>
		public static void WriteCookie(DataRow2 item, string name, string value)
		{
			WriteCookieAt(item, name, value, -1);
		}

		/// <summary>
		/// A non-negative index sets the cookiename and cookievalue slots at that position, while
		/// -1 selects the '#' attribute form. Both branches write name and value together so the
		/// two lists stay aligned.
		/// </summary>
		private static void WriteCookieAt(DataRow2 item, string name, string value, int index)
		{
			if (index > -1)
			{
				item.SetValueAtName("cookiename", name, index);
				item.SetValueAtName("cookievalue", value, index);
			}
			else
			{
				item.SetAttributeValue("cookiename#", name);
				item.SetAttributeValue("cookievalue#", value);
			}
		}

		/// <summary>
		/// Wraps a value in double quotes only when it contains '=' or ';', doubling any embedded
		/// double quotes, so a=b becomes "a=b". Values with neither character, including null and
		/// empty ones, are returned unchanged even if they contain quotes.
		/// </summary>
		public static string QuoteIfNeeded(string value)
		{
			if (value != null && value.Length > 0 && (value.IndexOf('=') > -1 || value.IndexOf(';') > -1))
			{
				TextBuilder builder = new TextBuilder();
				builder.Append('"');
				builder.Append(value.Replace("\"", "\"\""));
				builder.Append('"');
				return builder.ToString();
			}
			return value;
		}

		/// <summary>
		/// Searches a condition tree breadth-first, using pending as a queue, and returns the
		/// right-hand side of the first criterion whose left side is a general column equal to
		/// columnName. Both AND and OR branches are searched. A column written on the right, as in
		/// 5 = col, is not matched. With likeOnly set, only LIKE criteria count. Returns null when
		/// nothing matches.
		/// </summary>
		internal static SqlExpression FindCriteriaValue(SqlConditionNode condition, string columnName, bool likeOnly)
		{
			if (condition == null)
			{
				return null;
			}
			ItemList2<SqlExpression> pending = new ItemList2<SqlExpression>();
			pending.Add(condition);
			while (pending.Size() > 0)
			{
				// TakeAt(0) removes from the front, so shallower criteria are found before deeper
				// ones; taking from the end would change which match wins when a column appears
				// twice.
				SqlExpression sqlExpression = pending.TakeAt(0);
				if (sqlExpression is SqlCriteria)
				{
					SqlCriteria sqlCriteria = (SqlCriteria)sqlExpression;
					// The likeOnly clause reduces to this: any operator when likeOnly is false,
					// and only LIKE when it is true.
					if (sqlCriteria.GetLeft() is SqlGeneralColumn && ((SqlColumn)sqlCriteria.GetLeft()).Equals(columnName) && (!likeOnly || (likeOnly && sqlCriteria.GetOperator() == ComparisonType.LIKE)))
					{
						return sqlCriteria.GetRight();
					}
				}
				else if (sqlExpression is SqlCondition)
				{
					SqlCondition sqlCondition = (SqlCondition)sqlExpression;
					pending.Add(sqlCondition.GetLeft());
					pending.Add(sqlCondition.GetRight());
				}
			}
			return null;
		}

		/// <summary>
		/// Copies each caller-supplied parameter into the matching placeholder of the parsed
		/// statement, as a SqlValue built with valueFormat. CALL and EXEC statements bind by
		/// position, the nth placeholder taking the nth parameter; all other statements bind by
		/// name through FindParameterByName. A placeholder with no matching parameter throws,
		/// leaving earlier placeholders already updated. A null parser, statement or parameter list
		/// does nothing.
		/// </summary>
		public static void BindStatementParameters(SqlParser parser, QueryParameterCollection parameters, string valueFormat)
		{
			if (parser != null && parser.GetStatement() != null)
			{
				SqlCollection<SqlValueExpression> parameterList = parser.GetStatement().GetParameterList();
				if (parameterList == null)
				{
					return;
				}
				if (parser.GetCallable() != null || parser.GetExec() != null)
				{
					int index = 0;
					{
						foreach (SqlValueExpression item in parameterList)
						{
							// GetParameterAt returns null for an index past the end or a null
							// collection, which becomes the bind error; for example, three
							// placeholders and two parameters fail on the third.
							QueryParameter queryParameter = GetParameterAt(parameters, index);
							if (queryParameter == null)
							{
								throw new MirorelException("EvdeFenStatement", ErrorFactory2.Format("Unable to bind the parameter: {0}.", new object[1] { item
									.GetParameterName() }));
							}
							item.UpdateValue(new SqlValue(queryParameter.GetDataType(), queryParameter.GetOriginalValue(), valueFormat));
							index++;
						}
						return;
					}
				}
				foreach (SqlValueExpression item2 in parameterList)
				{
					// Name matching ignores case and a leading '@', so the placeholder @Id binds
					// the parameter "id".
					QueryParameter queryParameter2 = FindParameterByName(parameters, item2.GetParameterName());
					if (queryParameter2 == null)
					{
						throw new MirorelException("EvdeFenStatement", ErrorFactory2.Format("Unable to bind the parameter: {0}.", new object[1] { item2.GetParameterName() }));
					}
					item2.UpdateValue(new SqlValue(queryParameter2.GetDataType(), queryParameter2.GetOriginalValue(), valueFormat));
				}
			}
		}

		/// <summary>
		/// For ResultSetBase the fetch offset is reported as the row count; any other result set
		/// falls back to its rows-affected count.
		/// </summary>
		public static long GetRowCount(IResultSet resultSet)
		{
			if (resultSet is ResultSetBase)
			{
				return ((ResultSetBase)resultSet).GetFetchOffset();
			}
			return resultSet.GetRowsAffected();
		}

		/// <summary>
		/// Logs one page's result count and elapsed time. startTime must come from
		/// Clock.CurrentTimeMillis: started at 1000 and logged at 1250 reports 250 ms. The NextPage
		/// token is appended only when there is one.
		/// </summary>
		public static void LogPageSuccess(ConnectionBase connection, string nextPage, long count, long startTime)
		{
			TextBuilder builder = new TextBuilder();
			builder.Append(ResourceMessages.Format("Page successful: {0} results ({1} ms).", new object[2]
			{
				count,
				Clock.CurrentTimeMillis() - startTime
			}));
			if (nextPage != null)
			{
				builder.Append(" ").Append(ResourceMessages.Format("NextPage: [{0}].", new object[1] { nextPage }));
			}
			connection.WriteLog(builder.ToString(), 2);
		}

		/// <summary>
		/// Logs the original SQL text, a schema-only marker when the flags are strict, and the
		/// elapsed time. The result count appears only for SELECT statements with a count of zero
		/// or more, so a caller passes a negative count to leave it out.
		/// </summary>
		public static void LogQueryExecuted(ConnectionBase connection, SqlParser parser, int flags, long count, long startTime)
		{
			TextBuilder builder = new TextBuilder();
			builder.Append(ResourceMessages.Format("Executed query: [{0}].", new object[1] { parser.GetOriginal() }));
			if (ResultFlags.IsStrict(flags))
			{
				builder.Append(" ").Append(ResourceMessages.Format("Mode: [Schema Only].", Array.Empty<object>()));
			}
			if (parser.GetSelect() != null && count >= 0)
			{
				builder.Append(" ").Append(ResourceMessages.Format("Success: {0} results ({1} ms).", new object[2]
				{
					count,
					Clock.CurrentTimeMillis() - startTime
				}));
			}
			else
			{
				builder.Append(" ").Append(ResourceMessages.Format("Success: ({0} ms).", new object[1] { Clock.CurrentTimeMillis() - startTime }));
			}
			connection.WriteLog(builder.ToString(), 2);
		}

		public static QueryParameter FindParameterByName(QueryParameterCollection parameters, string name)
		{
			for (int i = 0; i < parameters.Size(); i++)
			{
				QueryParameter queryParameter = parameters.Get(i);
				int nameOffset = (name.StartsWith("@") ? 1 : 0);
				string parameterName = queryParameter.GetName();
				int parameterOffset = (parameterName.StartsWith("@") ? 1 : 0);
				if (StringUtil.EqualsIgnoreCaseAt(name, nameOffset, parameterName, parameterOffset))
				{
					return queryParameter;
				}
			}
			return null;
		}

		/// <summary>
		/// Unlike FindParameterByName, this accepts a null collection and returns null instead of
		/// failing.
		/// </summary>
		public static QueryParameter GetParameterAt(QueryParameterCollection parameters, int index)
		{
			if (parameters != null && index < parameters.Size())
			{
				return parameters.Get(index);
			}
			return null;
		}

		/// <summary>
		/// Case-insensitive membership test; a null value or a null list gives false rather than
		/// throwing.
		/// </summary>
		public static bool ContainsMatch(string value, ItemList<string> values)
		{
			if (value == null || values == null)
			{
				return false;
			}
			using (ItemEnumerator2<string> enumerator = values.Iterate())
			{
				while (enumerator.MoveNext())
				{
					if (StringUtil.EqualsIgnoreCase(enumerator.CurrentItem, value))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adds up the UTF-16 code units of the text and returns the total in decimal, so "ab"
		/// gives 97 + 98 = "195". The sum ignores order, so "ab" and "ba" give the same text.
		/// </summary>
		public static string SumCharCodes(string text)
		{
			long sum = 0L;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				sum += c;
			}
			return sum.ToString();
		}

		/// <summary>
		/// Builds a column name from a formula's name and its arguments, joined by underscores.
		/// Names longer than 15 characters are replaced by "rsbexpr" followed by SumCharCodes of
		/// the long name, so the same formula text always maps to the same short name.
		/// </summary>
		public static string BuildFormulaColumnName(SqlFormulaColumn column)
		{
			TextBuilder builder = new TextBuilder();
			AppendFormulaParts(column, builder);
			string name = builder.ToString();
			if (name.Length > 15)
			{
				name = "rsbexpr" + SumCharCodes(name);
			}
			return name;
		}

		/// <summary>
		/// Appends the function name, then one underscore-prefixed part per argument. Nested
		/// formulas recurse and add their own underscore because the builder is no longer empty.
		/// Columns contribute their name, wildcards contribute nothing, and other expressions
		/// contribute their evaluated value. CONCAT(a, LOWER(b)) therefore appends CONCAT, _a,
		/// _LOWER and then _b, in that order.
		/// </summary>
		private static void AppendFormulaParts(SqlFormulaColumn column, TextBuilder builder)
		{
			if (builder.Length > 0)
			{
				builder.Append("_");
			}
			builder.Append(column.GetColumnName());
			foreach (SqlExpression parameter in column.GetParameters())
			{
				if (parameter is SqlFormulaColumn)
				{
					AppendFormulaParts((SqlFormulaColumn)parameter, builder);
				}
				else if (!(parameter is SqlWildcardColumn))
				{
					string text = "";
					if (parameter is SqlColumn)
					{
						text = ((SqlColumn)parameter).GetColumnName();
					}
					else
					{
						// An argument that fails to evaluate contributes an empty part after its
						// underscore instead of stopping the name build.
						try
						{
							text = parameter.Evaluate().GetValueAsString("");
						}
						catch (Exception)
						{
						}
					}
					builder.Append("_" + EncodeNamePart(text));
				}
			}
		}

		private static string EncodeNamePart(string value)
		{
			return StringUtil.EncodeName(value);
		}

		/// <summary>
		/// True for the boxed integral and floating-point types listed and for decimal; char, bool,
		/// strings holding digits and null all give false.
		/// </summary>
		public static bool IsNumeric(object value)
		{
			if (!(value is sbyte) && !(value is byte) && !(value is short) && !(value is ushort) && !(value is int) && !(value is uint) && !(value is long) && !(value is ulong) && !(value is float) && !(value is double))
			{
				return value is decimal;
			}
			return true;
		}

		/// <summary>
		/// Wraps every int.Parse failure, including null, non-digit text and overflow such as
		/// "2147483648", in the provider's parse exception, which carries the offending value.
		/// int.Parse uses the current culture.
		/// </summary>
		public static int ParseIntOrThrow(string value)
		{
			try
			{
				return int.Parse(value);
			}
			catch (Exception)
			{
				throw new MirorelException("mirorel:parseint", ErrorFactory2.Format("The value {0} is not a valid integer.", new object[1] { value }));
			}
		}

		/// <summary>
		/// Same contract as ParseIntOrThrow but over the long range, with the same error code.
		/// </summary>
		public static long ParseLongOrThrow(string value)
		{
			try
			{
				return long.Parse(value);
			}
			catch (Exception)
			{
				throw new MirorelException("mirorel:parseint", ErrorFactory2.Format("The value {0} is not a valid integer.", new object[1] { value }));
			}
		}

		/// <summary>
		/// Uses the default location under the documents folder.
		/// </summary>
		public static string GetTempCsvPath(string name)
		{
			return BuildTempCsvPath(null, name);
		}

		/// <summary>
		/// With an explicit folder, the file name is appended directly, so the folder must already
		/// end with the path separator and must exist; nothing is created. Without a folder, the
		/// path is built under the user's documents folder, and two fixed nested subfolders are
		/// created on demand before the file name is appended.
		/// </summary>
		public static string BuildTempCsvPath(string folder, string name)
		{
			string separator = CommandDetector.PathSeparator;
			if (folder == null)
			{
				folder = PathResolver.GetDocumentsFolder() + separator;
			}
			else
			{
				return folder + "EVDEFEN_Temp_" + name + ".csv";
			}
			if (!folder.EndsWith(separator))
			{
				folder += separator;
			}
			// Each call both extends the path and creates the directory if it is missing, so the
			// second subfolder is created inside the first.
			folder = EnsureSubfolder("EvdeFen", folder, separator);
			folder = EnsureSubfolder("DrabeDex Data Provider", folder, separator);
			return folder + "EVDEFEN_Temp_" + name + ".csv";
		}

		/// <summary>
		/// Returns parent + folderName + separator, creating that directory when it does not exist;
		/// parent must already end with the separator.
		/// </summary>
		private static string EnsureSubfolder(string folderName, string parent, string separator)
		{
			parent = parent + folderName + separator;
			if (!StringUtil.DirectoryExists(parent))
			{
				StringUtil.CreateDirectory(parent);
			}
			return parent;
		}

		/// <summary>
		/// Groups integer data-type codes into the SQL value kinds used for literals. The groups
		/// agree with ToDbTypeFromCode: 5, 6 and 17 are its date and time codes, 3 its boolean
		/// code, and 2, 7, 8, 10, 11, 12 and 15 its numeric codes. Unlisted codes are treated as
		/// strings, the same as the explicitly listed 1, 13 and 16.
		/// </summary>
		public static SqlValueType ToSqlValueType(int dataType)
		{
    		switch (dataType)
    		{
		    default:
			    return SqlValueType.STRING;
		    case 6:
		    case 17:
		    case 5:
			    return SqlValueType.DATETIME;
		    case 3:
			    return SqlValueType.BOOLEAN;
		    case 2:
		    case 7:
		    case 8:
		    case 10:
		    case 11:
		    case 12:
		    case 15:
			    return SqlValueType.NUMBER;
		    case 1:
		    case 13:
		    case 16:
			    return SqlValueType.STRING;
		    }
		}

		/// <summary>
		/// Maps the same integer codes to DbType, with unlisted codes defaulting to String. Code 13
		/// maps to DbType.Object here, while ToSqlValueType treats it as a string. Codes 2 and 10
		/// both give Int16.
		/// </summary>
		public static DbType ToDbTypeFromCode(int dataType)
		{
    		switch (dataType)
    		{
		    default:
			    return DbType.String;
		    case 6:
			    return DbType.DateTime;
		    case 17:
			    return DbType.Time;
		    case 5:
			    return DbType.Date;
		    case 3:
			    return DbType.Boolean;
		    case 7:
			    return DbType.Decimal;
		    case 8:
		    case 15:
			    return DbType.Double;
		    case 2:
		    case 10:
			    return DbType.Int16;
		    case 11:
			    return DbType.Int32;
		    case 12:
			    return DbType.Int64;
		    case 13:
			    return DbType.Object;
		    }
		}

		/// <summary>
		/// Classifies a type name case-insensitively. The int, integer, long, decimal and double
		/// variants are numbers; date, datetime and time variants are date-times; boolean variants
		/// are booleans; and "object" is unknown. Null gives NULL. Any other name gives STRING,
		/// including names that TypeMap does accept, such as "bool", "int64" and "xs:bool".
		/// </summary>
		public static SqlValueType ParseSqlValueType(string typeName)
		{
			if (typeName == null)
			{
				return SqlValueType.NULL;
			}
			typeName = typeName.ToLower();
			if (typeName.Equals("int") || typeName.Equals("xs:int") || typeName.Equals("integer") || typeName.Equals("xs:integer") || typeName.Equals("int32"))
			{
				return SqlValueType.NUMBER;
			}
			if (typeName.Equals("decimal") || typeName.Equals("xs:decimal"))
			{
				return SqlValueType.NUMBER;
			}
			if (typeName.Equals("time") || typeName.Equals("xs:time"))
			{
				return SqlValueType.DATETIME;
			}
			if (typeName.Equals("long") || typeName.Equals("xs:long"))
			{
				return SqlValueType.NUMBER;
			}
			if (typeName.Equals("boolean") || typeName.Equals("xs:boolean"))
			{
				return SqlValueType.BOOLEAN;
			}
			if (typeName.Equals("datetime") || typeName.Equals("xs:datetime") || typeName.Equals("date") || typeName.Equals("xs:date"))
			{
				return SqlValueType.DATETIME;
			}
			if (typeName.Equals("double") || typeName.Equals("xs:double"))
			{
				return SqlValueType.NUMBER;
			}
			if (typeName.Equals("object"))
			{
				return SqlValueType.UNKNOWN;
			}
			return SqlValueType.STRING;
		}

		/// <summary>
		/// Rewrites SQL so that each parameter token is replaced by the parameter's value as a
		/// literal. Named tokens are looked up by name; each '?' is looked up by its 1-based
		/// position, so those parameters must be named "1", "2" and so on, with or without '@'.
		/// Values of quoted types are wrapped in single quotes with embedded quotes doubled, so
		/// O'Brien becomes 'O''Brien'. A null value becomes NULL. With no parameters the SQL is
		/// returned untouched.
		/// </summary>
		public static string ResolveInlineParameters(string sql, QueryParameterCollection parameters)
		{
			SqlTokenizer sqlTokenizer = new SqlTokenizer(sql);
			TextBuilder builder = new TextBuilder();
			// Counts only positional '?' tokens; named tokens do not advance it.
			int position = 1;
			if (parameters != null && parameters.Size() > 0)
			{
				while (!sqlTokenizer.EOF())
				{
					try
					{
						SqlToken sqlToken = sqlTokenizer.NextToken();
						if (sqlToken.IsParameter())
						{
							string parameterName = sqlToken.Value;
							// The lookup uses the position before it is advanced, so the first '?'
							// asks for parameter 1 and the second for parameter 2.
							QueryParameter queryParameter = FindParameter(position, parameterName, parameters);
							if (StringUtil.EqualsIgnoreCase("?", parameterName))
							{
								position++;
							}
							int length = sqlToken.Value.Length;
							// The code treats the statement text as ending with this token, so
							// cutting off the token's length copies only the SQL in front of it.
							string statementText = sqlTokenizer.GetStatementText();
							builder.Append(StringHelper.Substring(statementText, 0, statementText.Length - length));
							string value = queryParameter.GetValueAsString();
							if (value == null)
							{
								builder.Append("NULL");
							}
							else if (IsQuotedType(queryParameter.GetDataType()))
							{
								builder.Append("'");
								builder.Append(value.Replace("'", "''"));
								builder.Append("'");
							}
							else
							{
								builder.Append(value);
							}
							// Resets the tokenizer's start mark so the next GetStatementText call
							// begins after this token.
							sqlTokenizer.MarkStart();
						}
					}
					catch (Exception ex)
					{
						throw new MirorelException("Resolver", ex.Message);
					}
				}
				// Appends the SQL that remains after the last parameter token.
				builder.Append(sqlTokenizer.GetStatementText());
				return builder.ToString();
			}
			return sql;
		}

		public static string RenameParametersSequential(string sql, QueryParameterCollection parameters)
		{
			SqlTokenizer sqlTokenizer = new SqlTokenizer(sql);
			TextBuilder builder = new TextBuilder();
			int position = 1;
			if (parameters != null && parameters.Size() > 0)
			{
				while (!sqlTokenizer.EOF())
				{
					try
					{
						SqlToken sqlToken = sqlTokenizer.NextToken();
						if (sqlToken.IsParameter())
						{
							string parameterName = sqlToken.Value;
							QueryParameter queryParameter = FindParameter(position, parameterName, parameters);
							int length = sqlToken.Value.Length;
							string statementText = sqlTokenizer.GetStatementText();
							builder.Append((builder.Length == 0) ? "" : " ");
							builder.Append(StringHelper.Substring(statementText, 0, statementText.Length - length));
							if (StringUtil.EqualsIgnoreCase("?", parameterName))
							{
								// Post-increment: the first '?' becomes "p1" and position moves to
								// 2 for the next one. SetName changes the caller's parameter, so
								// the collection matches the rewritten SQL.
								parameterName = "p" + position++;
								queryParameter.SetName(parameterName);
							}
							if (!parameterName.StartsWith("@"))
							{
								builder.Append("@");
							}
							builder.Append(parameterName);
							sqlTokenizer.MarkStart();
						}
					}
					catch (Exception ex)
					{
						throw new MirorelException("Resolver", ex.Message);
					}
				}
				builder.Append(sqlTokenizer.GetStatementText());
				sql = builder.ToString();
			}
			return sql;
		}

		/// <summary>
		/// Range test by unsigned subtraction. (uint)(dataType - 5) &lt;= 1 holds only for 5 and 6,
		/// because a smaller code wraps to a huge unsigned value (4 - 5 becomes 4294967295).
		/// Likewise the second test accepts only 16 and 17. These four codes get quoted literals in
		/// ResolveInlineParameters.
		/// </summary>
		private static bool IsQuotedType(int dataType)
		{
			if ((uint)(dataType - 5) <= 1u || (uint)(dataType - 16) <= 1u)
			{
				return true;
			}
			return false;
		}

		private static QueryParameter FindParameter(int position, string name, QueryParameterCollection parameters)
		{
			if (name != null)
			{
				foreach (QueryParameter item in parameters)
				{
					string parameterName = item.GetName();
					int nameOffset = (name.StartsWith("@") ? 1 : 0);
					int parameterOffset = (parameterName.StartsWith("@") ? 1 : 0);
					if (StringUtil.EqualsIgnoreCaseAt(name, nameOffset, parameterName, parameterOffset))
					{
						return item;
					}
				}
			}
			foreach (QueryParameter item2 in parameters)
			{
				string parameterName2 = item2.GetName();
				int offset = (parameterName2.StartsWith("@") ? 1 : 0);
				// string.Concat(position) turns the int into its decimal text, so 3 becomes "3".
				if (StringUtil.EqualsIgnoreCaseAt(parameterName2, offset, string.Concat(position), 0))
				{
					return item2;
				}
			}
			throw new MirorelException("Resolver", ErrorFactory2.Format("Parameter {0} was not found in the parameter collection.", new object[1] { position }));
		}

		/// <summary>
		/// Returns the alias of every selected formula column whose name equals formulaName
		/// ignoring case, in column order. Two uses of the same formula yield two aliases.
		/// </summary>
		public static ItemList<string> GetFormulaAliases(string formulaName, SqlStatement statement)
		{
			ItemList<string> aliases = new ItemList<string>();
			foreach (SqlColumn column in statement.GetColumns())
			{
				if (column is SqlFormulaColumn && StringUtil.EqualsIgnoreCase(column.GetColumnName(), formulaName))
				{
					aliases.Add(column.GetAlias());
				}
			}
			return aliases;
		}

		/// <summary>
		/// Writes the same value under each alias on the item; a null value writes nothing, while
		/// an empty string is written.
		/// </summary>
		public static void AddAliasValues(ItemList<string> aliases, string value, DataRow2 item)
		{
			if (value == null)
			{
				return;
			}
			using (ItemEnumerator2<string> enumerator = aliases.Iterate())
			{
				while (enumerator.MoveNext())
				{
					string alias = enumerator.CurrentItem;
					item.SetAttributeValue(alias, value);
				}
			}
		}

		/// <summary>
		/// Throws when the property is missing or empty; the message names the property.
		/// </summary>
		public static void RequireConnectionProperty(IDataConnection connection, string propertyName)
		{
			if (StringUtil.IsNullOrEmpty(connection.GetConnectionProperty(propertyName)))
			{
				throw ErrorFactory2.Create("Connection", "The connection property '{0}' must be specified.", new object[1] { propertyName });
			}
		}

		/// <summary>
		/// These entry points differ only in where the connection comes from and whether catalog
		/// and schema narrow the lookup; all of them reach FetchColumns. The request variants cast
		/// the "connection" context attribute, so that attribute must hold an IDataConnection.
		/// </summary>
		public static ColumnInfo[] ListColumnsFromRequest(RequestContext3 request, string table)
		{
			return ListColumnsFromRequestFiltered(request, null, null, table);
		}

		public static ColumnInfo[] ListColumnsFromRequestFiltered(RequestContext3 request, string catalog, string schema, string table)
		{
			return FetchColumns((IDataConnection)request.GetContextAttribute("connection"), catalog, schema, table);
		}

		public static ColumnInfo[] ListColumnsFromConnection(IDataConnection connection, string table)
		{
			return FetchColumns(connection, null, null, table);
		}

		/// <summary>
		/// Any exception from the connection is rethrown as a column-listing exception with the
		/// original message. A null or empty result is turned into a not-found error, so any
		/// returned array has at least one column.
		/// </summary>
		public static ColumnInfo[] FetchColumns(IDataConnection connection, string catalog, string schema, string table)
		{
			ColumnInfo[] columns = null;
			try
			{
				columns = connection.GetColumns(catalog, schema, table);
			}
			catch (Exception ex)
			{
				throw new MirorelException("ListColumns", StringUtil.GetExceptionMessage(ex));
			}
			if (columns == null || columns.Length == 0)
			{
				throw ErrorFactory2.Create("ListColumns", "A table could not be found that matches {0}.", new object[1] { table });
			}
			return columns;
		}

		/// <summary>
		/// Procedure-parameter counterparts of the column lookups; all of them reach
		/// FetchProcedureParameters, with null catalog and schema unless these are given.
		/// </summary>
		public static SpParameterInfo[] ListProcedureParametersFromRequest(RequestContext3 request, string procedure)
		{
			return ListProcedureParametersFiltered(request, null, null, procedure);
		}

		public static SpParameterInfo[] ListProcedureParametersFiltered(RequestContext3 request, string catalog, string schema, string procedure)
		{
			return FetchProcedureParameters((IDataConnection)request.GetContextAttribute("connection"), catalog, schema, procedure);
		}

		public static SpParameterInfo[] ListProcedureParametersFromConnection(IDataConnection connection, string procedure)
		{
			return FetchProcedureParameters(connection, null, null, procedure);
		}

		/// <summary>
		/// Same contract as FetchColumns: connection failures are wrapped, and a null or empty
		/// parameter list is reported as a procedure that does not exist, so any returned array is
		/// non-empty.
		/// </summary>
		public static SpParameterInfo[] FetchProcedureParameters(IDataConnection connection, string catalog, string schema, string procedure)
		{
			SpParameterInfo[] procedureParameters = null;
			try
			{
				procedureParameters = connection.GetProcedureParameters(catalog, schema, procedure);
			}
			catch (Exception ex)
			{
				throw new MirorelException("ListSpParameters", StringUtil.GetExceptionMessage(ex));
			}
			if (procedureParameters == null || procedureParameters.Length == 0)
			{
				throw ErrorFactory2.Create("ListSpParameters", "The procedure '{0}' does not exist.", new object[1] { procedure });
			}
			return procedureParameters;
		}

		/// <summary>
		/// These wrap FetchColumns' result in a ColumnInfoCollection, so they throw the same
		/// not-found error.
		/// </summary>
		public static ColumnInfoCollection GetColumnSetFromRequest(RequestContext3 request, string table)
		{
			return GetColumnSetFiltered(request, null, null, table);
		}

		public static ColumnInfoCollection GetColumnSetFiltered(RequestContext3 request, string catalog, string schema, string table)
		{
			return BuildColumnSet((IDataConnection)request.GetContextAttribute("connection"), catalog, schema, table);
		}

		public static ColumnInfoCollection GetColumnSetFromConnection(IDataConnection connection, string table)
		{
			return BuildColumnSet(connection, null, null, table);
		}

		public static ColumnInfoCollection BuildColumnSet(IDataConnection connection, string catalog, string schema, string table)
		{
			return new ColumnInfoCollection(FetchColumns(connection, catalog, schema, table));
		}

		/// <summary>
		/// These wrap FetchProcedureParameters' result in a ParameterInfoList and share its errors.
		/// </summary>
		public static ParameterInfoList GetProcedureSetFromRequest(RequestContext3 request, string procedure)
		{
			return GetProcedureSetFiltered(request, null, null, procedure);
		}

		public static ParameterInfoList GetProcedureSetFiltered(RequestContext3 request, string catalog, string schema, string procedure)
		{
			return BuildProcedureSet((IDataConnection)request.GetContextAttribute("connection"), catalog, schema, procedure);
		}

		public static ParameterInfoList GetProcedureSetFromConnection(IDataConnection connection, string procedure)
		{
			return BuildProcedureSet(connection, null, null, procedure);
		}

		public static ParameterInfoList BuildProcedureSet(IDataConnection connection, string catalog, string schema, string procedure)
		{
			return new ParameterInfoList(FetchProcedureParameters(connection, catalog, schema, procedure));
		}

		/// <summary>
		/// Takes the connection from the request context and searches without catalog or schema,
		/// passing false for includeAll.
		/// </summary>
		public static TableInfo GetTableInfoFromRequest(RequestContext3 request, string table, bool includeViews)
		{
			return FetchTableInfo((IDataConnection)request.GetContextAttribute("connection"), null, null, table, includeViews, false);
		}

		/// <summary>
		/// Finds metadata for exactly one table or view with the given name. A ConnectionBase
		/// answers tables and views together in one list, filtered unless includeAll is set. Other
		/// connections are queried separately for tables and, when includeViews is set, for views,
		/// with failures wrapped as a table-listing exception. Throws when the name is in neither
		/// list or in both; otherwise returns the table entry before the view entry.
		/// </summary>
		public static TableInfo FetchTableInfo(IDataConnection connection, string catalog, string schema, string table, bool includeViews, bool includeAll)
		{
			TableInfoList tables = new TableInfoList();
			TableInfoList views = new TableInfoList();
			if (connection is ConnectionBase)
			{
				ConnectionBase connectionBase = (ConnectionBase)connection;
				if (includeViews)
				{
					// Views come back mixed into tables here, so views stays empty and the
					// both-lists check below cannot fire on this path.
					tables = connectionBase.FindTablesAndViews(catalog, schema, table, true);
					if (!includeAll)
					{
						tables.Filter(1001, "");
					}
				}
				else
				{
					tables = connectionBase.FindTables(catalog, schema, table);
					if (!includeAll)
					{
						tables.Filter(1001, "");
					}
				}
			}
			else
			{
				try
				{
					tables = new TableInfoList(connection.GetTables(catalog, schema, table));
					views = (includeViews ? new TableInfoList(connection.GetViews(catalog, schema, table)) : new TableInfoList());
				}
				catch (Exception ex)
				{
					throw new MirorelException("ListTables", StringUtil.GetExceptionMessage(ex));
				}
			}
			// A name found only among views counts only when includeViews is set.
			if (!tables.ContainsKey(table) && (!includeViews || !views.ContainsKey(table)))
			{
				throw ErrorFactory2.Create("ListTables", "A table could not be found that matches {0}.", new object[1] { table });
			}
			if (tables.ContainsKey(table) && views.ContainsKey(table))
			{
				throw ErrorFactory2.Create("ListTables", "Only one table was requested, yet information for multiple tables was returned when searching for {0}", new object[1] { table });
			}
			if (tables.ContainsKey(table))
			{
				return tables.FindTable(table);
			}
			return views.FindTable(table);
		}

		/// <summary>
		/// Returns null for a null or empty collection without looking. An exception from
		/// ColumnByName becomes an unrecognized-column error naming the collection's first table.
		/// </summary>
		public static ColumnInfo FindColumnInfo(string columnName, ColumnInfoCollection columns)
		{
			ColumnInfo result = null;
			try
			{
				if (columns != null && !columns.IsEmpty())
				{
					result = columns.ColumnByName(columnName);
				}
			}
			catch (Exception)
			{
				throw ErrorFactory2.Create("SQLParser", "Unrecognized column [{0}] in query for table [{1}].", new object[2]
				{
					columnName,
					columns.TableNameAt(0)
				});
			}
			return result;
		}

		/// <summary>
		/// Marks the descriptor as a column even when the column is unknown. When the column is
		/// found, it attaches the column's info and a display name: the column's extra info under
		/// extraInfoName if that is non-empty, otherwise the column's own name. For example, with
		/// extraInfoName "path" and extra info "/a/b" the name is "/a/b"; with an empty
		/// extraInfoName it is the column name.
		/// </summary>
		public static IColumnDescriptor ApplyColumnMetadata(SqlGeneralColumn column, IColumnDescriptor descriptor, ColumnInfoCollection columns, string extraInfoName)
		{
			descriptor.SetView(ValueKind.Column);
			ColumnInfo col = FindColumnInfo(column.GetColumnName(), columns);
			if (col != null)
			{
				descriptor.SetInfo(col);
				string name = (!StringUtil.IsNullOrEmpty(extraInfoName)) ? col.GetExtraInfo(extraInfoName) : "";
				if (StringUtil.IsNullOrEmpty(name))
				{
					name = col.GetColumnName();
				}
				descriptor.SetName(name);
			}
			return descriptor;
		}

		/// <summary>
		/// Sets the descriptor's view from the literal's evaluated value type, and its name to the
		/// value as text. STRING, DATETIME, NUMBER and BOOLEAN each set their matching view; other
		/// types leave the view as it was. A NULL literal overrides both, giving view Null and a
		/// null name.
		/// </summary>
		public static IColumnDescriptor ApplyValueMetadata(SqlValueExpression expression, IColumnDescriptor descriptor)
		{
			SqlValue sqlValue = expression.Evaluate();
			if (sqlValue.GetValueType() == SqlValueType.STRING)
			{
				descriptor.SetView(ValueKind.String);
			}
			if (sqlValue.GetValueType() == SqlValueType.DATETIME)
			{
				descriptor.SetView(ValueKind.DateTime);
			}
			else if (sqlValue.GetValueType() == SqlValueType.NUMBER)
			{
				descriptor.SetView(ValueKind.Number);
			}
			else if (sqlValue.GetValueType() == SqlValueType.BOOLEAN)
			{
				descriptor.SetView(ValueKind.Boolean);
			}
			descriptor.SetName(sqlValue.GetValueAsString(null));
			// Checked last so that it overwrites the name set just above.
			if (sqlValue.GetValueType() == SqlValueType.NULL)
			{
				descriptor.SetView(ValueKind.Null);
				descriptor.SetName(null);
			}
			return descriptor;
		}

		/// <summary>
		/// Stores the text of each list element and marks the descriptor as a list. Elements that
		/// fail to evaluate are left out, so the stored list can be shorter than the IN list.
		/// </summary>
		public static IColumnDescriptor ApplyListMetadata(SqlExpressionList list, IColumnDescriptor descriptor)
		{
			ItemList<string> values = new ItemList<string>();
			foreach (SqlExpression expr in list.GetExprList())
			{
				try
				{
					values.Add(expr.Evaluate().GetValueAsString(""));
				}
				catch (Exception)
				{
				}
			}
			descriptor.SetValues(values);
			descriptor.SetView(ValueKind.List);
			return descriptor;
		}

		/// <summary>
		/// True for EQUAL and the four ordering comparisons; false for all others, such as
		/// NOT_EQUAL, LIKE and IN.
		/// </summary>
		public static bool IsInclusiveComparison(ComparisonType comparison)
		{
			if (comparison == ComparisonType.BIGGER || comparison == ComparisonType.SMALLER || comparison == ComparisonType.BIGGER_EQUAL || comparison == ComparisonType.SMALLER_EQUAL || comparison == ComparisonType.EQUAL)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Single-pattern form; when removeUnspecifiedFields applies, an unfilled token ends in the
		/// missing-field error from BuildMissingTokensError.
		/// </summary>
		public static string ReplaceTokenPlaceholder(ItemList<ConnectionInfo> values, string pattern)
		{
			return ReplaceTokensWithOptions(values, new string[1] { pattern }, true, true);
		}

		public static string ReplaceTokens(ItemList<ConnectionInfo> values, string[] patterns)
		{
			return ReplaceTokensWithOptions(values, patterns, true, true);
		}

		public static string ReplaceTokensNoEncode(ItemList<ConnectionInfo> values, string[] patterns, bool removeUnspecifiedFields)
		{
			return ReplaceTokensWithOptions(values, patterns, true, removeUnspecifiedFields);
		}

		/// <summary>
		/// Forwards to ReplaceTokensCore with URL encoding of substituted values turned on.
		/// </summary>
		public static string ReplaceTokensWithOptions(ItemList<ConnectionInfo> values, string[] patterns, bool useName, bool removeUnspecifiedFields)
		{
			return ReplaceTokensCore(values, patterns, useName, removeUnspecifiedFields, true);
		}

		/// <summary>
		/// Fills {name} tokens in URL patterns from values, choosing the first pattern that can be
		/// filled completely, tried from most tokens to fewest. Token matching ignores case, each
		/// value fills only the first occurrence of its token, and the value's Location is
		/// inserted, URL-encoded when encode is set. On success, values is reduced to the entries
		/// that pattern did not use. If no pattern is completed, the last one tried is returned
		/// partly filled, or removeUnspecifiedFields raises the missing-field error.
		/// </summary>
		public static string ReplaceTokensCore(ItemList<ConnectionInfo> values, string[] patterns, bool useName, bool removeUnspecifiedFields, bool encode)
		{
			string text = "";
			ItemList<ConnectionInfo> unused = new ItemList<ConnectionInfo>();
			// Sorts patterns in place, in the caller's array, by descending count of '{'. For
			// example, {"/a", "/a/{id}/{sub}", "/a/{id}"} becomes {"/a/{id}/{sub}", "/a/{id}",
			// "/a"}. Each step compares the current occupants of slots i and j, so the result is
			// ordered as by a selection sort.
			for (int i = 0; i < patterns.Length; i++)
			{
				for (int j = i + 1; j < patterns.Length; j++)
				{
					int count = 0;
					int count2 = 0;
					for (int k = 0; k < patterns[i].Length; k++)
					{
						if (patterns[i][k] == '{')
						{
							count++;
						}
					}
					for (int k = 0; k < patterns[j].Length; k++)
					{
						if (patterns[j][k] == '{')
						{
							count2++;
						}
					}
					if (count2 > count)
					{
						string value = patterns[i];
						patterns[i] = patterns[j];
						patterns[j] = value;
					}
				}
			}
			for (int i = 0; i < patterns.Length; i++)
			{
				// unused is rebuilt for every pattern, so only the values left over by the pattern
				// that succeeds are kept.
				unused = new ItemList<ConnectionInfo>();
				text = patterns[i];
				for (int j = 0; j < values.Size(); j++)
				{
					ConnectionInfo info = values.Get(j);
					// useName selects the value's Name rather than its Category as the token text.
					// Both sides are lower-cased, so {ID} in a pattern matches a value named id.
					string key = (useName ? info.Name : info.Category).ToLower();
					string token = "{" + key.ToLower() + "}";
					if (text.ToLower()
						.Contains(token))
					{
						int index = text.ToLower()
							.IndexOf(token);
						string replacement = (encode ? StringUtil.UrlEncode(info.Location) : info.Location);
						// The index comes from the lower-cased copy, but the cut is made in the
						// original text, so the pattern keeps its own casing outside the token:
						// "/Items/{Id}" with id = 7 becomes "/Items/7".
						text = StringHelper.Substring(text, 0, index) + replacement + StringHelper.Substring(text, index + token.Length);
					}
					else
					{
						unused.Add(info);
					}
				}
				// A pattern counts as complete only when no brace is left; then values keeps only
				// the unused entries and the search stops. For example, pattern "/a/{id}" with
				// values id=5 and top=10 returns "/a/5" and leaves values holding only top.
				if (text.IndexOf('{') == -1 && text.IndexOf('}') == -1)
				{
					values.Clear();
					values.AddAll(unused);
					break;
				}
			}
			// Requires both brace characters to be present; when removeUnspecifiedFields is false,
			// the partly filled text is returned as it is.
			if (text.IndexOf('{') != -1 && text.IndexOf('}') != -1)
			{
				text = (removeUnspecifiedFields ? BuildMissingTokensError(patterns) : text);
			}
			return text;
		}

		/// <summary>
		/// Builds, and when tokens exist throws, the missing-token error for a single pattern.
		/// </summary>
		public static string BuildMissingTokenError(string pattern)
		{
			return BuildMissingTokensError(new string[1] { pattern });
		}

		/// <summary>
		/// Lists the tokens of each pattern in upper case, joined by " and " within a pattern and
		/// ", or " between patterns. It walks the array from last to first, which after
		/// ReplaceTokensCore's sort means fewest tokens first. It throws with that text when any
		/// token was found, and otherwise returns an empty string.
		/// </summary>
		public static string BuildMissingTokensError(string[] patterns)
		{
			bool found = false;
			TextBuilder builder = new TextBuilder();
			builder.Append("At least ");
			for (int index = patterns.Length - 1; index >= 0; index--)
			{
				ItemList<string> tokens = ExtractBetween(patterns[index], "{", "}");
				for (int i = 0; i < tokens.Size(); i++)
				{
					found = true;
					builder.Append(tokens.Get(i).ToUpper());
					if (i < tokens.Size() - 1)
					{
						builder.Append(" and ");
					}
				}
				if (index > 0)
				{
					builder.Append(", or ");
				}
			}
			builder.Append(" should be specified in this SQL statement.");
			if (found)
			{
				throw new MirorelException("500", builder.ToString());
			}
			return "";
		}

		/// <summary>
		/// Collects the text between each start marker and the following end marker, resuming the
		/// search at the last end marker found. Returns null, not an empty list, when the text or
		/// either marker is null or empty.
		/// </summary>
		private static ItemList<string> ExtractBetween(string text, string start, string end)
		{
			ItemList<string> parts = null;
			if (!StringUtil.IsNullOrEmpty(text) && !StringUtil.IsNullOrEmpty(start) && !StringUtil.IsNullOrEmpty(end))
			{
				parts = new ItemList<string>();
				int startIndex = 0;
				int endIndex = 0;
				while (startIndex > -1 && endIndex > -1)
				{
					startIndex = text.IndexOf(start, endIndex);
					if (startIndex <= -1)
					{
						break;
					}
					endIndex = text.IndexOf(end, startIndex);
					if (endIndex <= -1)
					{
						break;
					}
					parts.Add(StringHelper.Substring(text, startIndex + start.Length, endIndex));
				}
			}
			return parts;
		}

		/// <summary>
		/// Shorthand that URL-encodes the values.
		/// </summary>
		public static string BuildQueryString(ItemList<ConnectionInfo> values)
		{
			return BuildQueryStringEncoded(values, true);
		}

		/// <summary>
		/// Joins the values as name=location pairs after a '?', separated by '&amp;', so top=10 and
		/// skip=5 give "?top=10&amp;skip=5", and an empty list gives "". Names are never encoded;
		/// locations are URL-encoded only when encode is set.
		/// </summary>
		public static string BuildQueryStringEncoded(ItemList<ConnectionInfo> values, bool encode)
		{
			string query = "";
			int count = values.Size();
			if (count > 0)
			{
				query += "?";
			}
			for (int i = 0; i < count; i++)
			{
				string pair = values.Get(i).Name + "=" + (encode ? StringUtil.UrlEncode(values.Get(i).Location) : values.Get(i).Location);
				query += ((i == count - 1) ? pair : (pair + "&"));
			}
			return query;
		}

		/// <summary>
		/// Shorthand with an empty prefix.
		/// </summary>
		public static void AddExtraInfoField(ColumnInfo column, DataRow2 item, string extraInfoName, string pathName, string nameName)
		{
			AddExtraInfoFieldWithPrefix(column, item, extraInfoName, pathName, nameName, "");
		}

		/// <summary>
		/// When the column has extra info under extraInfoName, writes prefix plus that value under
		/// pathName and the column name under nameName; columns without that extra info add
		/// nothing.
		/// </summary>
		public static void AddExtraInfoFieldWithPrefix(ColumnInfo column, DataRow2 item, string extraInfoName, string pathName, string nameName, string prefix)
		{
			string extraInfo = column.GetExtraInfo(extraInfoName);
			if (!StringUtil.IsNullOrEmpty(extraInfo))
			{
				item.SetAttributeValue(pathName, prefix + extraInfo);
				item.SetAttributeValue(nameName, column.GetColumnName());
			}
		}

		/// <summary>
		/// For every column, records the mapping from extra info to column name in map and writes
		/// the path and name attributes. Any exception ends the loop without being reported, so the
		/// columns after a failing one are not processed.
		/// </summary>
		public static void AddAllExtraInfo(ColumnInfoCollection columns, DataRow2 item, PropertyMap map, string mapInfoName, string extraInfoName, string pathName, string nameName)
		{
			try
			{
				foreach (ColumnInfo column in columns.ToArray())
				{
					MapExtraInfoName(mapInfoName, map, column);
					AddExtraInfoField(column, item, extraInfoName, pathName, nameName);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Maps the lower-cased extra info value to the column name; for example, extra info
		/// "Customer/Id" on column CustomerId stores "customer/id" pointing to CustomerId. Skipped
		/// when the value is empty or equals the column name ignoring case.
		/// </summary>
		public static void MapExtraInfoName(string extraInfoName, PropertyMap map, ColumnInfo column)
		{
			string columnName = column.GetColumnName();
			string extraInfo = column.GetExtraInfo(extraInfoName);
			if (!StringUtil.IsNullOrEmpty(extraInfo))
			{
				extraInfo = column.GetExtraInfo(extraInfoName);
				if (!StringUtil.EqualsIgnoreCase(extraInfo, columnName))
				{
					map.Put(extraInfo.ToLower(), columnName);
				}
			}
		}

		/// <summary>
		/// Same condition as MapExtraInfoName, but writes the prefixed path and the column name
		/// onto the item twice: under elementmap:path# and elementmap:name#, and under elementpath#
		/// and elementname#.
		/// </summary>
		public static void AddElementMapping(string extraInfoName, DataRow2 item, ColumnInfo column, string prefix)
		{
			string columnName = column.GetColumnName();
			string extraInfo = column.GetExtraInfo(extraInfoName);
			if (!StringUtil.IsNullOrEmpty(extraInfo))
			{
				extraInfo = column.GetExtraInfo(extraInfoName);
				if (!StringUtil.EqualsIgnoreCase(extraInfo, columnName))
				{
					item.SetAttributeValue("elementmap:path#", prefix + extraInfo);
					item.SetAttributeValue("elementmap:name#", columnName);
					item.SetAttributeValue("elementpath#", prefix + extraInfo);
					item.SetAttributeValue("elementname#", columnName);
				}
			}
		}

		/// <summary>
		/// Shorthand with no WHERE criteria.
		/// </summary>
		public static void CollectColumnMappings(ColumnInfoCollection columns, RequestContext3 request, string extraInfoName, ItemList2<string[]> mappings)
		{
			CollectColumnMappingsWhere(columns, request, extraInfoName, mappings, null);
		}

		/// <summary>
		/// Applies CollectColumnMappingWhere to each column in order.
		/// </summary>
		public static void CollectColumnMappingsWhere(ColumnInfoCollection columns, RequestContext3 request, string extraInfoName, ItemList2<string[]> mappings, SqlExpression criteria)
		{
			foreach (ColumnInfo column in columns.ToArray())
			{
				CollectColumnMappingWhere(column, request, extraInfoName, mappings, criteria);
			}
		}

		public static void CollectColumnMapping(ColumnInfo column, RequestContext3 request, string extraInfoName, ItemList2<string[]> mappings)
		{
			CollectColumnMappingWhere(column, request, extraInfoName, mappings, null);
		}

		/// <summary>
		/// Adds a {column, value} pair for a column that has extra info and a non-empty request
		/// value. When the WHERE criteria pin the column with an equality, CollectEqualityValue
		/// adds the criteria's value instead, and the request value is not added. Because of
		/// short-circuiting, the criteria are consulted only when the first two checks pass.
		/// </summary>
		public static void CollectColumnMappingWhere(ColumnInfo column, RequestContext3 request, string extraInfoName, ItemList2<string[]> mappings, SqlExpression criteria)
		{
			if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo(extraInfoName)) && !StringUtil.IsNullOrEmpty(request.GetValue(column.GetColumnName())) && !CollectEqualityValue(criteria, column.GetColumnName(), mappings))
			{
				mappings.Add(new string[2]
				{
					column.GetColumnName(),
					request.GetValue(column.GetColumnName())
				});
			}
		}

		/// <summary>
		/// Searches criteria joined by AND for column = value or value = column, matching the
		/// column name ignoring case, and adds the other side's evaluated text as the mapping. OR
		/// branches and other operators are not searched. It returns true after the first pair is
		/// added, so the left subtree wins when both sides mention the column.
		/// </summary>
		private static bool CollectEqualityValue(SqlExpression criteria, string columnName, ItemList2<string[]> mappings)
		{
			if (criteria is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)criteria;
				if (sqlCondition.GetLogicOp() == SqlLogicalOperator.And)
				{
					if (CollectEqualityValue(sqlCondition.GetLeft(), columnName, mappings))
					{
						return true;
					}
					return CollectEqualityValue(sqlCondition.GetRight(), columnName, mappings);
				}
			}
			else if (criteria is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)criteria;
				ComparisonType @operator = sqlCriteria.GetOperator();
				if (@operator == ComparisonType.EQUAL && StringUtil.EqualsIgnoreCase(sqlCriteria.GetResolvedLeftName(), columnName))
				{
					mappings.Add(new string[2]
					{
						columnName,
						sqlCriteria.GetRight().Evaluate().GetValueAsString("")
					});
					return true;
				}
				if (@operator == ComparisonType.EQUAL && StringUtil.EqualsIgnoreCase(sqlCriteria.GetResolvedRightName(), columnName))
				{
					mappings.Add(new string[2]
					{
						columnName,
						sqlCriteria.GetLeft().Evaluate().GetValueAsString("")
					});
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the column and value descriptors from a criterion in one of three shapes: column
		/// op literal, column op list, or literal op column. Returns whether both descriptors ended
		/// up with a view other than None. For any other shape nothing is set, so the result
		/// depends on the views the descriptors started with.
		/// </summary>
		public static bool ApplyCriteriaMetadata(SqlCriteria criteria, IColumnDescriptor column, IColumnDescriptor value, ColumnInfoCollection columns, ref ComparisonType comparison, string extraInfoName)
		{
			if (criteria.GetLeft() is SqlGeneralColumn && criteria.GetRight() is SqlValueExpression)
			{
				ApplyColumnMetadata((SqlGeneralColumn)criteria.GetLeft(), column, columns, extraInfoName);
				ApplyValueMetadata((SqlValueExpression)criteria.GetRight(), value);
			}
			else if (criteria.GetLeft() is SqlGeneralColumn && criteria.GetRight() is SqlExpressionList)
			{
				ApplyColumnMetadata((SqlGeneralColumn)criteria.GetLeft(), column, columns, extraInfoName);
				ApplyListMetadata((SqlExpressionList)criteria.GetRight(), value);
			}
			else if (criteria.GetRight() is SqlGeneralColumn && criteria.GetLeft() is SqlValueExpression)
			{
				ApplyColumnMetadata((SqlGeneralColumn)criteria.GetRight(), column, columns, extraInfoName);
				ApplyValueMetadata((SqlValueExpression)criteria.GetLeft(), value);
				// The value is on the left: the caller's operator is turned to read column first.
				InvertComparison(ref comparison);
			}
			if (column.GetView() == ValueKind.None || value.GetView() == ValueKind.None)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Statement types not listed give an empty string.
		/// </summary>
		public static string StatementTypeName(StatementType type)
		{
    		switch (type)
    		{
		    case StatementType.UNPARSED:
			    return "UNPARSED";
		    case StatementType.SELECT:
			    return "SELECT";
		    case StatementType.SELECTINTO:
			    return "SELECTINTO";
		    case StatementType.DELETE:
			    return "DELETE";
		    case StatementType.INSERT:
			    return "INSERT";
		    case StatementType.UPSERT:
			    return "UPSERT";
		    case StatementType.UPDATE:
			    return "UPDATE";
		    case StatementType.CACHE:
			    return "CACHE";
		    case StatementType.CHECKCACHE:
			    return "CHECKCACHE";
		    case StatementType.REPLICATE:
			    return "REPLICATE";
		    case StatementType.KILL:
			    return "KILL";
		    case StatementType.GETDELETED:
			    return "GETDELETED";
		    case StatementType.METAQUERY:
			    return "METAQUERY";
		    case StatementType.MEMORYQUERY:
			    return "MEMORYQUERY";
		    case StatementType.LOADMEMORYQUERY:
			    return "LOADMEMORYQUERY";
		    case StatementType.QUERYCACHE:
			    return "QUERYCACHE";
		    case StatementType.RESET:
			    return "RESET";
		    case StatementType.EXEC:
			    return "EXEC";
		    case StatementType.CALL:
			    return "CALL";
		    case StatementType.CREATE:
			    return "CREATE";
		    case StatementType.DROP:
			    return "DROP";
		    case StatementType.COMMIT:
			    return "COMMIT";
		    case StatementType.XML:
			    return "XML";
		    case StatementType.ALTERTABLE:
			    return "ALTERTABLE";
		    case StatementType.UNKNOWN:
			    return "UNKNOWN";
		    case StatementType.SP:
			    return "SP";
		    default:
			    return "";
		    }
		}

		/// <summary>
		/// Mirrors the ordering operators so that 5 &lt; col reads as col &gt; 5. BIGGER_EQUAL and
		/// SMALLER_EQUAL swap the same way; all other operators, such as EQUAL and LIKE, are left
		/// unchanged.
		/// </summary>
		public static void InvertComparison(ref ComparisonType comparison)
		{
			if (comparison == ComparisonType.BIGGER)
			{
				comparison = ComparisonType.SMALLER;
			}
			else if (comparison == ComparisonType.SMALLER)
			{
				comparison = ComparisonType.BIGGER;
			}
			else if (comparison == ComparisonType.BIGGER_EQUAL)
			{
				comparison = ComparisonType.SMALLER_EQUAL;
			}
			else if (comparison == ComparisonType.SMALLER_EQUAL)
			{
				comparison = ComparisonType.BIGGER_EQUAL;
			}
		}

		/// <summary>
		/// Both wrappers pass no settings; this one also encodes column names.
		/// </summary>
		public static string BuildTableXml(TableInfo table, ColumnInfo[] columns, string getOperation, string postOperation, string mergeOperation, string deleteOperation, string getDeletedOperation)
		{
			return BuildTableXmlCore(table, columns, null, getOperation, postOperation, mergeOperation, deleteOperation, getDeletedOperation, true);
		}

		public static string BuildTableXmlWithFlag(TableInfo table, ColumnInfo[] columns, string getOperation, string postOperation, string mergeOperation, string deleteOperation, string getDeletedOperation, bool encodeNames)
		{
			return BuildTableXmlCore(table, columns, null, getOperation, postOperation, mergeOperation, deleteOperation, getDeletedOperation, encodeNames);
		}

		/// <summary>
		/// Emits the table script as XML text. It writes an info element titled with the encoded
		/// table name and carrying the remark and other: attributes, then one element per column
		/// with pseudo columns after the regular ones, then a fixed Rows@Next input. Optional
		/// api:set lines from settings and one api:script block per supplied operation follow. GET
		/// is emitted for any table, while POST, MERGE, DELETE and GETDELETED appear only when the
		/// table type is not VIEW, ignoring case.
		/// </summary>
		public static string BuildTableXmlCore(TableInfo table, ColumnInfo[] columns, DataRow2 settings, string getOperation, string postOperation, string mergeOperation, string deleteOperation, string getDeletedOperation, bool encodeNames)
		{
			string title = StringUtil.EncodeName(table.GetTableName());
			TextBuilder otherAttributes = new TextBuilder();
			// otherAttributes first holds the table's other: attributes for the info element.
			// BuildColumnXml later clears and refills the same builder for each column, so the
			// info line must be written before the column loop.
			AppendTableOtherAttributes(table, otherAttributes);
			// The capacity is a starting hint of 200 characters per column; it does not limit the
			// output.
			TextBuilder script = new TextBuilder(columns.Length * 200);
			TextBuilder pseudoColumns = new TextBuilder();
			script.Append("<api:script xmlns:api=\"http://apiscript.com/ns?v1\" xmlns:xs=\"http://www.evdefen.com/ns/rsbscript/2\" xmlns:other=\"http://apiscript.com/ns?v1\">\r\n");
			script.Append("  <api:info title=\"" + title + "\" description=\"" + StringUtil.XmlEncode(StringUtil.IfEmpty(table.GetRemark(), "")) + "\"" + otherAttributes.ToString() + ">\r\n");
			ColumnInfo[] array = columns;
			foreach (ColumnInfo columnInfo in array)
			{
				bool isPseudo = false;
				try
				{
					// A missing or unparsable IsPseudoColumn value counts as a regular column.
					isPseudo = StringUtil.ParseBool(columnInfo.GetExtraInfo("IsPseudoColumn"), false);
				}
				catch (Exception)
				{
				}
				if (!isPseudo)
				{
					script.Append("    " + BuildColumnXml(columnInfo, table.GetTableType(), otherAttributes, encodeNames, isPseudo) + "\r\n");
				}
				else
				{
					pseudoColumns.Append("    " + BuildColumnXml(columnInfo, table.GetTableType(), otherAttributes, encodeNames, isPseudo) + "\r\n");
				}
			}
			// Pseudo columns are emitted as input elements after all the regular attr elements,
			// whatever their position in columns.
			script.Append(pseudoColumns);
			script.Append("\r\n    <input name=\"Rows@Next\"            desc=\"Identifier for the next page of results. Do not set this value manually.\" />\r\n");
			script.Append("  </api:info>\r\n\r\n");
			if (settings != null)
			{
				foreach (string name in settings.GetNames())
				{
					// A setting whose read throws the provider exception is written with the text
					// NULL.
					string value = "NULL";
					try
					{
						value = settings.GetValue(name);
					}
					catch (MirorelException)
					{
					}
					script.Append("  <api:set attr=\"").Append(name).Append("\" value=\"")
						.Append(value)
						.Append("\" />\r\n");
				}
			}
			script.Append(BuildMethodScript("GET", getOperation));
			if (!StringUtil.EqualsIgnoreCase(table.GetTableType(), "VIEW"))
			{
				script.Append(BuildMethodScript("POST", postOperation));
				script.Append(BuildMethodScript("MERGE", mergeOperation));
				script.Append(BuildMethodScript("DELETE", deleteOperation));
				script.Append(BuildMethodScript("GETDELETED", getDeletedOperation));
			}
			script.Append("</api:script>");
			return script.ToString();
		}

		/// <summary>
		/// Formats one column as an attr element, or as an input element for a pseudo column. It
		/// carries the name, the type name from SqlMetadataHelper, and optional key, size, readonly
		/// and references attributes. isrequired is always present, and empty when the column has
		/// no IsRequired info. The description is XML-encoded.
		/// </summary>
		private static string BuildColumnXml(ColumnInfo column, string tableType, TextBuilder otherAttributes, bool encodeName, bool isPseudo)
		{
			string dataType = SqlMetadataHelper.MapCodeToTypeName(column.GetDataType());
			string keyAttribute = (column.GetIsKey() ? " key=\"true\"" : "");
			string requiredAttribute = " isrequired=\"" + StringUtil.IfEmpty(column.GetExtraInfo("IsRequired"), "") + "\"";
			string sizeAttributes = BuildColumnSizeAttributes(column);
			string readonlyAttribute = BuildReadonlyAttribute(column, tableType);
			string referenceAttribute = (StringUtil.IsNullOrEmpty(column.GetReference()) ? "" : (" references=\"" + column.GetReference() + "\""));
			// Must run before string.Format, which reads the builder for placeholder {8}; it
			// replaces any earlier content with this column's other: attributes.
			AppendColumnOtherAttributes(column, otherAttributes);
			return string.Format("<" + (isPseudo ? "input" : "attr") + " name=\"{0}\" xs:type=\"{1}\"{2}{3}{4}{5}{6} description=\"{7}\"{8}/>", new object[9]
			{
				encodeName ? StringUtil.EncodeName(column.GetColumnName()) : column.GetColumnName(),
				dataType,
				keyAttribute,
				requiredAttribute,
				sizeAttributes,
				readonlyAttribute,
				referenceAttribute,
				StringUtil.XmlEncode(StringUtil.IfEmpty(column.GetDescription(), "")),
				otherAttributes.ToString()
			});
		}

		/// <summary>
		/// Codes 2, 3, 5, 6, 10, 11 and 12 get no size attribute. Codes 7, 8 and 15, the decimal
		/// and double codes in ToDbTypeFromCode, report precision as columnsize plus a scale
		/// attribute. Every other code reports the column size.
		/// </summary>
		private static string BuildColumnSizeAttributes(ColumnInfo column)
		{
			string result = "";
			if (column.GetDataType() != 12 && column.GetDataType() != 5 && column.GetDataType() != 6 && column.GetDataType() != 3 && column.GetDataType() != 11 && column.GetDataType() != 10 && column.GetDataType() != 2)
			{
				if (column.GetDataType() == 7 || column.GetDataType() == 8 || column.GetDataType() == 15)
				{
					result = " columnsize=\"" + column.GetPrecision() + "\"  scale=\"" + column.GetScale() + "\"";
				}
				else
				{
					result = " columnsize=\"" + column.GetColumnSize() + "\"";
				}
			}
			return result;
		}

		/// <summary>
		/// Views get no readonly attribute; for other tables it is written as true or false.
		/// </summary>
		private static string BuildReadonlyAttribute(ColumnInfo column, string tableType)
		{
			string result = "";
			if (!StringUtil.EqualsIgnoreCase(tableType, "VIEW"))
			{
				if (column.GetIsReadonly())
				{
					result = " readonly=\"true\"";
				}
				else
				{
					result = " readonly=\"false\"";
				}
			}
			return result;
		}

		/// <summary>
		/// Clears the builder, then appends each extra info whose name starts with other: in any
		/// casing as an attribute with the lower-cased name and an XmlEncode'd value.
		/// </summary>
		private static void AppendColumnOtherAttributes(ColumnInfo column, TextBuilder builder)
		{
			builder.SetLength(0);
			foreach (string item in column.ListExtraInfoNames())
			{
				if (item.ToLower().StartsWith("other:"))
				{
					string extraInfo = column.GetExtraInfo(item);
					builder.Append(" " + item.ToLower() + "=\"" + StringUtil.XmlEncode(extraInfo) + "\"");
				}
			}
		}

		/// <summary>
		/// Table counterpart of AppendColumnOtherAttributes, with the same clear-then-append rule.
		/// </summary>
		private static void AppendTableOtherAttributes(TableInfo table, TextBuilder builder)
		{
			builder.SetLength(0);
			foreach (string item in table.ListExtraInfoNames())
			{
				if (item.ToLower().StartsWith("other:"))
				{
					string extraInfo = table.GetExtraInfo(item);
					builder.Append(" " + item.ToLower() + "=\"" + StringUtil.XmlEncode(extraInfo) + "\"");
				}
			}
		}

		/// <summary>
		/// Returns an api:script block for the method that calls the operation; for example,
		/// ("GET", "listRows") gives method="GET" with op="listRows". A null or empty argument
		/// gives an empty string, so the caller can append the result unconditionally.
		/// </summary>
		private static string BuildMethodScript(string method, string operation)
		{
			string result = "";
			if (!StringUtil.IsNullOrEmpty(method) && !StringUtil.IsNullOrEmpty(operation))
			{
				result = "\r\n  <api:script method=\"{0}\">\r\n    <api:call op=\"{1}\">\r\n      <api:push/>\r\n    </api:call>\r\n  </api:script>\r\n";
				result = string.Format(result, method, operation);
			}
			return result;
		}

		/// <summary>
		/// Gathers the literal values of every IN list on columnName anywhere in the tree, through
		/// AND and OR alike, in order and without duplicates. Only column IN (list) with the column
		/// on the left counts; non-literal list members and null values are skipped. For example, a
		/// IN (1, 2) OR a IN (2, 3) adds 1, 2 and 3.
		/// </summary>
		public static void CollectInValues(SqlExpression criteria, ItemList<string> values, string columnName)
		{
			if (criteria is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)criteria;
				CollectInValues(sqlCondition.GetLeft(), values, columnName);
				CollectInValues(sqlCondition.GetRight(), values, columnName);
			}
			else
			{
				if (!(criteria is SqlCriteria))
				{
					return;
				}
				SqlCriteria sqlCriteria = (SqlCriteria)criteria;
				if (sqlCriteria.GetLeft() is SqlGeneralColumn && StringUtil.EqualsIgnoreCase(((SqlGeneralColumn)sqlCriteria.GetLeft()).GetColumnName(), columnName) && sqlCriteria.GetRight() is SqlExpressionList && sqlCriteria.GetOperator() == ComparisonType.IN)
				{
					{
						foreach (SqlExpression expr in ((SqlExpressionList)sqlCriteria.GetRight()).GetExprList())
						{
							if (!(expr is SqlValueExpression))
							{
								continue;
							}
							string valueAsString = ((SqlValueExpression)expr).Evaluate().GetValueAsString(null);
							if (valueAsString != null && !values.Contains(valueAsString))
							{
								values.Add(valueAsString);
							}
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// Renders criteria as filter text of the form column op 'value'. Both sides of a condition
		/// are combined as (left And right), and only the non-empty side is kept when the other
		/// cannot be rendered. A criterion renders only when its column is on the left, the right
		/// side is not a list and the operator is not IN; anything else gives an empty string. For
		/// example, a = 5 AND b IN (1, 2) gives a = '5'.
		/// </summary>
		public static string BuildFilterExpression(SqlExpression criteria, ColumnInfoCollection columns)
		{
			if (criteria is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)criteria;
				string logicOp = LogicOpName(sqlCondition);
				string left = BuildFilterExpression(sqlCondition.GetLeft(), columns);
				string right = BuildFilterExpression(sqlCondition.GetRight(), columns);
				if (!StringUtil.IsNullOrEmpty(left) && !StringUtil.IsNullOrEmpty(right))
				{
					return "(" + left + " " + logicOp + " " + right + ")";
				}
				if (!StringUtil.IsNullOrEmpty(left))
				{
					return left;
				}
				if (!StringUtil.IsNullOrEmpty(right))
				{
					return right;
				}
			}
			else if (criteria is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)criteria;
				ColumnDescriptor column = new ColumnDescriptor();
				ColumnDescriptor value = new ColumnDescriptor();
				ComparisonType @operator = sqlCriteria.GetOperator();
				// Fills the column and value names from the metadata; a criterion whose shape
				// yields no views is dropped.
				if (!ApplyCriteriaMetadata(sqlCriteria, column, value, columns, ref @operator, ""))
				{
					return "";
				}
				if (sqlCriteria.GetLeft() is SqlGeneralColumn && !(sqlCriteria.GetRight() is SqlExpressionList) && @operator != ComparisonType.IN)
				{
					// The value descriptor's name holds the literal's text set by
					// ApplyValueMetadata, while the operator text comes from the criterion itself.
					return column.ColumnName + " " + sqlCriteria.GetOperatorAsString() + " '" + value.ColumnName + "'";
				}
			}
			return "";
		}

		/// <summary>
		/// Names the condition's operator as And, Or or Unknown, the spellings
		/// BuildFilterExpression puts between its sides; anything else gives an empty string.
		/// </summary>
		public static string LogicOpName(SqlCondition condition)
		{
			if (condition.GetLogicOp() == SqlLogicalOperator.And)
			{
				return "And";
			}
			if (condition.GetLogicOp() == SqlLogicalOperator.Or)
			{
				return "Or";
			}
			if (condition.GetLogicOp() == SqlLogicalOperator.Unknown)
			{
				return "Unknown";
			}
			return "";
		}

		/// <summary>
		/// Comparison types not listed give an empty string.
		/// </summary>
		public static string ComparisonTypeName(ComparisonType comparison)
		{
    		switch (comparison)
    		{
		    default:
			    return "";
		    case ComparisonType.NONE:
			    return "NONE";
		    case ComparisonType.EQUAL:
			    return "EQUAL";
		    case ComparisonType.BIGGER_EQUAL:
			    return "BIGGER_EQUAL";
		    case ComparisonType.BIGGER:
			    return "BIGGER";
		    case ComparisonType.SMALLER_EQUAL:
			    return "SMALLER_EQUAL";
		    case ComparisonType.SMALLER:
			    return "SMALLER";
		    case ComparisonType.NOT_EQUAL:
			    return "NOT_EQUAL";
		    case ComparisonType.IS_NOT:
			    return "IS_NOT";
		    case ComparisonType.IS:
			    return "IS";
		    case ComparisonType.FALSE:
			    return "FALSE";
		    case ComparisonType.LIKE:
			    return "LIKE";
		    case ComparisonType.IN:
			    return "IN";
		    case ComparisonType.NOT_IN:
			    return "NOT_IN";
		    case ComparisonType.CONTAINS:
			    return "CONTAINS";
		    case ComparisonType.CUSTOM:
			    return "CUSTOM";
		    }
		}

		/// <summary>
		/// Finds the literal compared for equality with columnName, with the column on either side.
		/// It searches only through AND conditions and tries the left subtree first. An OR
		/// condition, null criteria or no match gives null. For example, a = 1 AND a = 2 gives "1".
		/// </summary>
		public static string FindEqualityLiteral(SqlExpression criteria, string columnName)
		{
			string text = null;
			if (criteria == null)
			{
				return text;
			}
			if (criteria is SqlCondition)
			{
				SqlCondition sqlCondition = (SqlCondition)criteria;
				if (sqlCondition.GetLogicOp() == SqlLogicalOperator.And)
				{
					text = FindEqualityLiteral(sqlCondition.GetLeft(), columnName);
					if (text == null)
					{
						text = FindEqualityLiteral(sqlCondition.GetRight(), columnName);
					}
				}
			}
			else if (criteria is SqlCriteria)
			{
				SqlCriteria sqlCriteria = (SqlCriteria)criteria;
				if (sqlCriteria.GetOperator() == ComparisonType.EQUAL && sqlCriteria.GetLeft() is SqlGeneralColumn && StringUtil.EqualsIgnoreCase(((SqlGeneralColumn)sqlCriteria.GetLeft()).GetColumnName(), columnName) && sqlCriteria.GetRight() is SqlValueExpression)
				{
					text = ((SqlValueExpression)sqlCriteria.GetRight()).Evaluate().GetValueAsString(null);
				}
				else if (sqlCriteria.GetOperator() == ComparisonType.EQUAL && sqlCriteria.GetRight() is SqlGeneralColumn && StringUtil.EqualsIgnoreCase(((SqlGeneralColumn)sqlCriteria.GetRight()).GetColumnName(), columnName) && sqlCriteria.GetLeft() is SqlValueExpression)
				{
					text = ((SqlValueExpression)sqlCriteria.GetLeft()).Evaluate().GetValueAsString(null);
				}
			}
			return text;
		}

		/// <summary>
		/// The type name "array", compared case-sensitively, normalizes the value as a ';' list.
		/// Any other type name goes through ConvertBooleanValue with the code SqlMetadataHelper
		/// maps it to, which changes only boolean-coded values.
		/// </summary>
		public static string ConvertValueByType(string value, string typeName, string booleanFormat)
		{
			if (typeName.Equals("array"))
			{
				value = StringUtil.NormalizeList(value, ";");
			}
			else if (!typeName.Equals("array"))
			{
				value = ConvertBooleanValue(value, SqlMetadataHelper.MapTypeNameToCode(typeName), booleanFormat);
			}
			return value;
		}

		/// <summary>
		/// For code 3 only, rewrites the value as true or false when booleanFormat is exactly
		/// "word", and as 1 or 0 otherwise; unparsable input becomes false or 0. Values with other
		/// codes are returned unchanged.
		/// </summary>
		public static string ConvertBooleanValue(string value, int dataType, string booleanFormat)
		{
			if (dataType == 3)
			{
				if (booleanFormat.Equals("word"))
				{
					value = (StringUtil.ParseBool(value, false) ? "true" : "false");
				}
				else
				{
					value = (StringUtil.ParseBool(value, false) ? "1" : "0");
				}
			}
			return value;
		}

		/// <summary>
		/// Chooses the JSON node kind for a type name: "aggregate" and "array" give the array kind,
		/// and other names are mapped to a data-type code and then through MapDataTypeCode.
		/// </summary>
		public static int GetMappedType(string typeName, int dateKind)
		{
			int result = NodeKinds<JsonNode>.StringKind;
			if (typeName.Equals("aggregate") || typeName.Equals("array"))
			{
				result = NodeKinds<JsonNode>.ArrayKind;
			}
			else
			{
				result = MapDataTypeCode(SqlMetadataHelper.MapTypeNameToCode(typeName), dateKind);
			}
			return result;
		}

		/// <summary>
		/// Maps data-type codes to JSON node kinds using the same groups as ToSqlValueType: 3 is
		/// boolean, the numeric codes give number, and unlisted codes give string. The date and
		/// time codes 5, 6 and 17 return dateKind as passed, so the caller chooses how dates are
		/// represented.
		/// </summary>
		public static int MapDataTypeCode(int dataType, int dateKind)
		{
			int result = NodeKinds<JsonNode>.StringKind;
			switch (dataType)
			{
			case 3:
				result = NodeKinds<JsonNode>.BooleanKind;
				break;
			case 2:
			case 7:
			case 8:
			case 10:
			case 11:
			case 12:
			case 15:
				result = NodeKinds<JsonNode>.NumberKind;
				break;
			case 5:
			case 6:
			case 17:
				result = dateKind;
				break;
			default:
				result = NodeKinds<JsonNode>.StringKind;
				break;
			}
			return result;
		}

		/// <summary>
		/// Records the column name mapped to its alias, both lower-cased, with every '/' in the
		/// alias turned into '_'. For example, extra info "Items/Id" on column ItemId stores itemid
		/// mapped to items_id. Columns without the extra info are skipped.
		/// </summary>
		public static void AddColumnAlias(ColumnInfo column, KeyValueMap<string, string> aliases, string extraInfoName)
		{
			string alias = column.GetExtraInfo(extraInfoName);
			alias = StringUtil.ReplaceAll(alias, "/", "_");
			if (!StringUtil.IsNullOrEmpty(alias))
			{
				aliases.Put(column.GetColumnName().ToLower(), alias.ToLower());
			}
		}

		/// <summary>
		/// Copies the item's value for a column into values under the lower-cased column name, only
		/// when the column has extra info under extraInfoName and the value is non-empty.
		/// </summary>
		public static void AddColumnMapping(ColumnInfo column, DataRow2 item, PropertyMap values, string extraInfoName)
		{
			string columnName = column.GetColumnName();
			string value = item.GetValue(columnName);
			if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo(extraInfoName)) && !StringUtil.IsNullOrEmpty(value))
			{
				values.Put(columnName.ToLower(), item.GetValue(columnName));
			}
		}

		/// <summary>
		/// aliases maps a name to the key currently used in indexes; each key found is moved to the
		/// name and keeps its index. For example, indexes {items_id: 3} with aliases {itemid:
		/// items_id} becomes {itemid: 3}. Keys not present in indexes are ignored.
		/// </summary>
		public static void RemapKeysToAliases(PropertyMap indexes, KeyValueMap<string, string> aliases)
		{
			IReadable keys = aliases.KeyReader();
			while (keys.HasValue())
			{
				string name = (string)keys.GetValueObject();
				string key = aliases.Get(name);
				if (indexes.ContainsKey(key))
				{
					int index = (int)indexes.Get(key);
					indexes.Remove(key);
					indexes.Put(name, index);
				}
			}
		}

		/// <summary>
		/// Like RemapKeysToAliases, except that when the name already has its own entry, the alias
		/// key is left in place. The name is pointed at the alias's index only after the loop. For
		/// example, indexes {id: 0, x_id: 3} with aliases {id: x_id} ends as {id: 3, x_id: 3}.
		/// </summary>
		public static void RemapKeysWithDuplicates(PropertyMap indexes, KeyValueMap<string, string> aliases)
		{
			KeyValueMap<string, int> duplicates = new KeyValueMap<string, int>();
			IReadable keys = aliases.KeyReader();
			while (keys.HasValue())
			{
				string name = (string)keys.GetValueObject();
				string key = aliases.Get(name);
				if (indexes.ContainsKey(key))
				{
					int index = (int)indexes.Get(key);
					if (indexes.ContainsKey(name))
					{
						duplicates.Put(name, index);
						continue;
					}
					indexes.Remove(key);
					indexes.Put(name, index);
				}
			}
			IReadable duplicateKeys = duplicates.KeyReader();
			while (duplicateKeys.HasValue())
			{
				string name = (string)duplicateKeys.GetValueObject();
				int index = duplicates.Get(name);
				indexes.Put(name, index);
			}
		}

		/// <summary>
		/// Gives each entry of values a new index after those already in indexes, and rekeys values
		/// by that index. For example, indexes with 4 entries and values {City: X, Zip: 9} gain
		/// city at 4 and zip at 5, and values becomes {4: X, 5: 9}. The new entries are gathered in
		/// reindexed before values is cleared and refilled, so values is not modified while its
		/// keys are being read.
		/// </summary>
		public static void ReindexKeys(PropertyMap indexes, PropertyMap values)
		{
			int index = indexes.Size();
			PropertyMap reindexed = new PropertyMap();
			IReadable keys = values.KeyReader();
			while (keys.HasValue())
			{
				string name = (string)keys.GetValueObject();
				string value = (string)values.Get(name);
				reindexed.Put(index, value);
				indexes.Put(name.ToLower(), index);
				index++;
			}
			values.Clear();
			IReadable newKeys = reindexed.KeyReader();
			while (newKeys.HasValue())
			{
				index = (int)newKeys.GetValueObject();
				values.Put(index, reindexed.Get(index));
			}
		}

		/// <summary>
		/// Places each indexed value into row at its index. When there are values, the row is first
		/// padded with nulls to one slot per entry in indexes. An index inside the row overwrites
		/// that slot, and a larger one is inserted. For example, a 2-element row, 4 indexes and
		/// values {1: a} pad the row to 4 and set slot 1 to a.
		/// </summary>
		public static void CopyIndexedValues(PropertyMap indexes, ObjectList3 row, PropertyMap values)
		{
			while (indexes.Size() > row.Size() && values.Size() > 0)
			{
				row.Add(null);
			}
			IReadable keys = values.KeyReader();
			while (keys.HasValue())
			{
				int index = (int)keys.GetValueObject();
				if (row.Size() >= index + 1)
				{
					row.Set(index, values.Get(index));
				}
				else
				{
					row.InsertAt(index, values.Get(index));
				}
			}
		}

		/// <summary>
		/// Gives each column not flagged true under skipInfoName the next index. It registers the
		/// column's lower-cased name and, when different, its lower-cased alias from extraInfoName
		/// at that same index. Skipped columns take no index, so the indexes stay dense. With
		/// stripPrefix, the alias loses its first character and '/' becomes '_', so "/Order/Id"
		/// gives "order_id".
		/// </summary>
		public static void IndexColumnNames(PropertyMap indexes, ColumnInfo[] columns, string extraInfoName, bool stripPrefix, string skipInfoName)
		{
			int index = 0;
			ColumnInfo[] array = columns;
			foreach (ColumnInfo columnInfo in array)
			{
				if (!StringUtil.ParseBool(columnInfo.GetExtraInfo(skipInfoName), false))
				{
					indexes.Put(columnInfo.GetColumnName().ToLower(), index);
					string alias = columnInfo.GetExtraInfo(extraInfoName);
					if (!StringUtil.IsNullOrEmpty(alias) && !StringUtil.EqualsIgnoreCase(columnInfo.GetColumnName(), alias))
					{
						if (stripPrefix)
						{
							alias = StringHelper.Substring(alias, 1);
							alias = alias.Replace("/", "_");
						}
						indexes.Put(alias.ToLower(), index);
					}
					index++;
				}
			}
		}

		/// <summary>
		/// Returns the key "&lt;user connection&gt;:&lt;query id&gt;", with each part defaulting to
		/// "0" when empty, and stores the query id as the item's iterator@key unless one is already
		/// set. ClearConnectionCache relies on this prefix form to find a connection's entries.
		/// </summary>
		public static string GetQueryIdentifier(RequestContext3 request, DataRow2 item)
		{
			IDataConnection dataConnection = (IDataConnection)request.GetContextAttribute("connection");
			string queryId = StringUtil.IfEmpty((string)request.GetContextAttribute("queryid"), "0");
			if (StringUtil.IsNullOrEmpty(item.GetValue("iterator@key")))
			{
				item.SetAttributeValue("iterator@key", queryId);
			}
			return StringUtil.IfEmpty(dataConnection.GetConnectionProperty("_userconnection"), "0") + ":" + queryId;
		}

		/// <summary>
		/// Under syncRoot, stops and removes every enumerator whose key starts with this
		/// connection's id followed by ':'. When notify is set, it then runs the close-connections
		/// command for that id outside the lock. The colon keeps connection 1 from matching keys of
		/// connection 12, such as "12:5".
		/// </summary>
		public static void ClearConnectionCache(RequestContext3 request, KeyValueMap<string, IScriptEnumerator> enumerators, object syncRoot, bool notify)
		{
			string connectionId = ((IDataConnection)request.GetContextAttribute("connection")).GetConnectionProperty("_userconnection");
			lock (syncRoot)
			{
				IReadable keys = enumerators.KeyReader();
				while (keys.HasValue())
				{
					string key = (string)keys.GetValueObject();
					if (key.StartsWith(connectionId + ":"))
					{
						enumerators.Get(key).Stop();
						enumerators.RemoveKey(key);
					}
				}
			}
			if (notify)
			{
				DataRow2 record = RecordFactory.CreateEmptyRecord();
				record.SetAttributeValue("connectionid", connectionId);
				request.CallWithItem(new CloseConnectionsCommand(), record);
			}
		}

		/// <summary>
		/// Builds a row laid out by indexes, with one null slot per entry. Every item value whose
		/// key is also in indexes is copied from the item's position to the target position, and
		/// keys not in indexes are dropped. The row is set on the request's work item, not on item.
		/// For example, item keys {b: 0, a: 1} with indexes {a: 0, b: 1} swap the two values.
		/// </summary>
		public static void RemapResultColumns(DataRow2 item, RequestContext3 request, PropertyMap indexes)
		{
			PropertyMap itemIndexes = (PropertyMap)item.GetHashtable();
			IReadable keys = itemIndexes.KeyReader();
			ObjectList3 itemValues = (ObjectList3)item.GetArrayList();
			ObjectList3 row = new ObjectList3(indexes.Size());
			for (int i = 0; i < indexes.Size(); i++)
			{
				row.Add(null);
			}
			while (keys.HasValue())
			{
				object key = keys.GetValueObject();
				if (indexes.ContainsKey(key))
				{
					int index = (int)itemIndexes.Get(key);
					int index2 = (int)indexes.Get(key);
					row.Set(index2, itemValues.Get(index));
				}
			}
			request.GetWorkItem().SetArrayList(row);
		}

		/// <summary>
		/// For each column with extra info, turns '/' into '_', lower-cases the result, and moves
		/// that alias's index to the lower-cased column name. When the column name already has its
		/// own entry, the alias is kept and the name is repointed to the alias's index after the
		/// loop, as in RemapKeysWithDuplicates.
		/// </summary>
		public static void RemapColumnAliases(PropertyMap indexes, ColumnInfoCollection columns, string extraInfoName)
		{
			KeyValueMap<string, int> duplicates = new KeyValueMap<string, int>();
			{
				foreach (ColumnInfo column in columns.ToArray())
				{
					string name = column.GetColumnName().ToLower();
					string alias = StringUtil.ReplaceAll(column.GetExtraInfo(extraInfoName), "/", "_");
					if (StringUtil.IsNullOrEmpty(alias))
					{
						continue;
					}
					alias = alias.ToLower();
					if (!indexes.ContainsKey(alias))
					{
						continue;
					}
					int index = (int)indexes.Get(alias);
					if (!indexes.ContainsKey(name))
					{
						indexes.Remove(alias);
						indexes.Put(name, index);
					}
					else
					{
						duplicates.Put(name, index);
					}
				}
				IReadable keys = duplicates.KeyReader();
				while (keys.HasValue())
				{
					string name = (string)keys.GetValueObject();
					int value = duplicates.Get(name);
					indexes.Put(name, value);
				}
				return;
			}
		}

		/// <summary>
		/// Adds an index, starting after the existing entries, for each column that has extra info
		/// and a non-empty value on item, and stores the value under that numeric index in values.
		/// For example, with 3 existing indexes and mapped columns City and Zip both set, city gets
		/// 3 and zip gets 4.
		/// </summary>
		public static void CollectMappedValues(PropertyMap indexes, ColumnInfoCollection columns, DataRow2 item, PropertyMap values, string extraInfoName)
		{
			int index = indexes.Size();
			foreach (ColumnInfo column in columns.ToArray())
			{
				string columnName = column.GetColumnName();
				string value = item.GetValue(columnName);
				if (!StringUtil.IsNullOrEmpty(column.GetExtraInfo(extraInfoName)) && !StringUtil.IsNullOrEmpty(value))
				{
					indexes.Put(columnName.ToLower(), index);
					values.Put(index, value);
					index++;
				}
			}
		}

		/// <summary>
		/// Recreates the LastResultInfo table from columns, falling back to a single id column when
		/// none are given. It then inserts one row per result with its error message, status code,
		/// description, a normalized Success flag and each column's value, empty when absent, and
		/// finally drops cleanupTable. Each table operation's failure is rethrown as a provider
		/// exception, and a failed insert stops the remaining rows.
		/// </summary>
		public static void WriteResultInfo(ColumnInfo[] columns, BulkRowsTable table, ItemList2<DataRow2> results, RequestContext3 request, string cleanupTable)
		{
			if (columns == null || columns.Length == 0)
			{
				columns = new ColumnInfo[1] { new ColumnInfo("id", 16, 32) };
			}
			try
			{
				// Dropping first discards the previous call's results, so only this batch remains
				// in the table.
				table.DropTable("LastResultInfo");
				table.CreateResultsTableWith(columns);
			}
			catch (Exception ex)
			{
				throw new MirorelException("", MailException.GetMessage(ex));
			}
			for (int i = 0; i < results.Size(); i++)
			{
				DataRow2 result = results.Get(i);
				DataRow2 row = request.CreateItem();
				row.SetAttributeValue("ErrorMessage", result.GetValue("ErrorMessage"));
				row.SetAttributeValue("ErrorStatusCode", result.GetValue("ErrorStatusCode"));
				row.SetAttributeValue("ErrorDescription", result.GetValue("ErrorDescription"));
				// The stored text comes from BoolToString rather than from the raw input; a
				// missing or unparsable value becomes false.
				row.SetAttributeValue("Success", StringUtil.BoolToString(StringUtil.ParseBool(result.GetValue("Success"), false)));
				for (int j = 0; j < columns.Length; j++)
				{
					string columnName = columns[j].GetColumnName();
					row.SetAttributeValue(columnName, StringUtil.IfEmpty(result.GetValue(columnName), ""));
				}
				try
				{
					table.InsertRow("LastResultInfo", row);
				}
				catch (Exception ex2)
				{
					throw new MirorelException("", MailException.GetMessage(ex2));
				}
			}
			try
			{
				table.DropTable(cleanupTable);
			}
			catch (Exception ex3)
			{
				throw new MirorelException("", MailException.GetMessage(ex3));
			}
		}

		/// <summary>
		/// True for INSERT, UPDATE, DELETE or UPSERT statements that carry a SELECT; any other
		/// statement gives false.
		/// </summary>
		public static bool HasSelectSubquery(SqlStatement statement)
		{
			if (statement is SqlInsertStatement && ((SqlInsertStatement)statement).GetSelect() != null)
			{
				return true;
			}
			if (statement is SqlUpdateStatement && ((SqlUpdateStatement)statement).GetSelect() != null)
			{
				return true;
			}
			if (statement is SqlDeleteStatement && ((SqlDeleteStatement)statement).GetSelect() != null)
			{
				return true;
			}
			if (statement is SqlUpsertStatement && ((SqlUpsertStatement)statement).GetSelect() != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A query counts as a procedure when the parsed query says so. Failing that, it counts
		/// when IsStoredProcedureCall says it is not a call and parsing produced no statement, so
		/// unparsed text with a command type other than 1 counts as a procedure.
		/// </summary>
		public static bool IsStoredProcedureQuery(SQLQuery query, ConnectionBase connection)
		{
			bool isCall = IsStoredProcedureCall(connection, query);
			bool isProcedure = query.GetQuery().IsStoredProcedure();
			if (!isProcedure)
			{
				isProcedure = !isCall && query.GetQuery().GetStatement() == null;
			}
			return isProcedure;
		}

		/// <summary>
		/// Only command type 1 can be a call. With the connection's transport flag set, every such
		/// query is one; otherwise only those parsed as pass-through statements are.
		/// </summary>
		public static bool IsStoredProcedureCall(ConnectionBase connection, SQLQuery query)
		{
			if (query.GetCommandType() == 1)
			{
				if (!connection.GetTransportFlag())
				{
					return query.GetQuery().GetStatement() is SqlPassThroughStatement;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Puts the ReplicateTimeCheckColumns connection property, empty when unset, ahead of the
		/// application-wide defaults; the defaults are joined with commas so both settings are
		/// parsed with the same syntax.
		/// </summary>
		public static string[] GetReplicationCheckColumns(IDataConnection connection, SqlTable table, ILogger logger)
		{
			string configured = StringUtil.IfEmpty(connection.GetConnectionProperty("ReplicateTimeCheckColumns"), "");
			string defaults = StringUtil.Join(",", DataAccessRegistry.AppConfig.GetConfigAsStringArray(DbOptions.ReplicationTimeCheckColumns, new string[1] { "" }));
			return ResolveCheckColumns(connection, table, logger, configured, defaults);
		}

		/// <summary>
		/// Fills a missing catalog and schema from the connection, then lists the configured check
		/// columns for the table followed by the default ones. Both settings are parsed before
		/// either is added. A parse error in either is therefore logged as a warning, when a logger
		/// is given, and yields an empty array.
		/// </summary>
		public static string[] ResolveCheckColumns(IDataConnection connection, SqlTable table, ILogger logger, string configured, string defaults)
		{
			string catalog = table.GetCatalog();
			if (catalog == null)
			{
				catalog = connection.GetCatalogName();
			}
			string schema = table.GetSchema();
			if (schema == null)
			{
				schema = connection.GetSchemaName();
			}
			string tableName = table.GetName();
			ItemList<string> columns = new ItemList<string>();
			try
			{
				ItemList<string> configuredColumns = ParseCheckColumns(configured, catalog, schema, tableName, ',');
				ItemList<string> defaultColumns = ParseCheckColumns(defaults, catalog, schema, tableName, ',');
				columns.AddAll(configuredColumns);
				columns.AddAll(defaultColumns);
			}
			catch (Exception ex)
			{
				if (logger != null)
				{
					logger.Log(2, "", ResourceMessages.Format("Warning: {0}", new object[1] { StringUtil.GetExceptionMessage(ex) }));
				}
			}
			return columns.ToArray(typeof(string));
		}

		/// <summary>
		/// Reads comma-separated entries in strict mode. An entry without a value is a column for
		/// any table, while table=columns gives columns for that one table, where the table may be
		/// qualified with schema and catalog. The target table is matched by its normalized built
		/// name, trying catalog.schema.table, then schema.table, then the table alone. A match
		/// returns only that entry's columns, split and trimmed on commas; otherwise the general
		/// columns are returned.
		/// </summary>
		private static ItemList<string> ParseCheckColumns(string setting, string catalog, string schema, string table, char separator)
		{
			ConnectionStringParser parser = new ConnectionStringParser(setting);
			parser.SetStrictMode(true);
			parser.SetSeparator(separator);
			ConnectionStringPair pair = parser.ReadNextPair();
			string entryCatalog;
			string entrySchema;
			ItemList<string> generalColumns = new ItemList<string>();
			PropertyMap tableColumns = new PropertyMap();
			SqlBuilder sqlBuilder = SqlBuilder.CreateBuilder();
			while (pair != null)
			{
				if (pair.Value == null)
				{
					generalColumns.Add(pair.RawKey);
				}
				else
				{
					string[] parts = ExpressionParser.ParseTableNameParts(new SqlTokenizer(pair.RawKey));
					entryCatalog = null;
					entrySchema = null;
					string entryTable;
					// One part is a table, two parts are schema and table, and three or more are
					// read as catalog, schema and table, with any further parts ignored.
					if (parts.Length == 1)
					{
						entryTable = parts[0];
					}
					else if (parts.Length == 2)
					{
						entrySchema = parts[0];
						entryTable = parts[1];
					}
					else
					{
						entryCatalog = parts[0];
						entrySchema = parts[1];
						entryTable = parts[2];
					}
					// Entry keys and the lookup keys below go through the same BuildTable and
					// NormalizeKey steps, so they are compared in the same form.
					string key = StringUtil.NormalizeKey(sqlBuilder.BuildTable(new SqlTable(entryCatalog, entrySchema, entryTable)));
					tableColumns.Put(key, pair.Value);
				}
				pair = parser.ReadNextPair();
			}
			string tableKey = StringUtil.NormalizeKey(sqlBuilder.BuildTable(new SqlTable(catalog, schema, table)));
			bool found = false;
			if (tableColumns.ContainsKey(tableKey))
			{
				found = true;
			}
			if (!found)
			{
				tableKey = StringUtil.NormalizeKey(sqlBuilder.BuildTable(new SqlTable((string)null, schema, table)));
				if (tableColumns.ContainsKey(tableKey))
				{
					found = true;
				}
			}
			if (!found)
			{
				tableKey = StringUtil.NormalizeKey(sqlBuilder.BuildTable(new SqlTable(table)));
				if (tableColumns.ContainsKey(tableKey))
				{
					found = true;
				}
			}
			if (found)
			{
				ItemList<string> matched = new ItemList<string>();
				string value = (string)tableColumns.Get(tableKey);
				if (value.Contains(","))
				{
					string[] names = StringUtil.SplitTrimmed(value, true, ",");
					if (names != null)
					{
						for (int i = 0; i < names.Length; i++)
						{
							matched.Add(names[i]);
						}
					}
				}
				else
				{
					matched.Add(value);
				}
				return matched;
			}
			return generalColumns;
		}

		/// <summary>
		/// For an indexed item, lets each selected column's alias address the same value slot as
		/// its column name. When the lower-cased alias is not yet a key but the lower-cased column
		/// name is, the alias is added with the column's index. Items that are not indexed and a
		/// null column list are left alone.
		/// </summary>
		public static void CopyAliasesFromColumns(DataRow2 item, SqlCollection<SqlColumn> columns)
		{
			if (!item.IsIndexed() || columns == null)
			{
				return;
			}
			PropertyMap indexes = (PropertyMap)item.GetHashtable();
			foreach (SqlColumn column in columns)
			{
				if (!indexes.ContainsKey(column.GetAlias().ToLower()) && indexes.ContainsKey(column.GetColumnName().ToLower()))
				{
					// The alias is added as written, not lower-cased.
					indexes.Put(column.GetAlias(), indexes.Get(column.GetColumnName().ToLower()));
				}
			}
		}

		/// <summary>
		/// Returns the table name of the SELECT attached to a DELETE, UPDATE, INSERT or UPSERT
		/// statement, checked in that order, and an empty string for any other statement or one
		/// without a SELECT.
		/// </summary>
		public static string GetDmlTableName(SqlStatement statement)
		{
			if (statement is SqlDeleteStatement && ((SqlDeleteStatement)statement).GetSelect() != null)
			{
				return ((SqlDeleteStatement)statement).GetSelect().GetTableName();
			}
			if (statement is SqlUpdateStatement && ((SqlUpdateStatement)statement).GetSelect() != null)
			{
				return ((SqlUpdateStatement)statement).GetSelect().GetTableName();
			}
			if (statement is SqlInsertStatement && ((SqlInsertStatement)statement).GetSelect() != null)
			{
				return ((SqlInsertStatement)statement).GetSelect().GetTableName();
			}
			if (statement is SqlUpsertStatement && ((SqlUpsertStatement)statement).GetSelect() != null)
			{
				return ((SqlUpsertStatement)statement).GetSelect().GetTableName();
			}
			return "";
		}
	}
}

/*
 * Gathers option settings for the replicate statement: connection properties read from a driver's
 * property table, cache options built from user-defined connection properties, a map of statement
 * cache options, and a lookup of a join step by table. LoadOptionValues fills the Replication map
 * on its first call and then keeps it, so later calls return the same map without querying again.
 * The static constructor registers a resource resolver and sets the shared generalColumn and Label
 * fields before the type is first used.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class ReplicateStatement : EvdeFenStatement
	{
		private JavaHashtable<string, string> LoadOptionValues(IDataAccess dataAccess)
		{
			// The map is built only once. If the driver check fails or the query throws, the map
			// stays empty, and that empty map is still returned on every later call.
			if (Replication == null)
			{
				Replication = new JavaHashtable<string, string>();
				if (dataAccess is prirolor.IRealDbDataAccess && ((prirolor.IRealDbDataAccess)dataAccess).GetDriverInfo().IsCDataDriver)
				{
					SqlParser sqlParser = SqlParser.Parse("SELECT Property, Value FROM sys_connection_properties");
					object obj = null;
					try
					{
						obj = dataAccess.ExecuteQuery(new SQLQuery(sqlParser as SqlParser, 1), null, 0);
						while ((obj as IResultSet).Next())
						{
							string key = (string)(obj as IResultSet).GetValue(0);
							string value = (string)(obj as IResultSet).GetValue(1);
							// Rows with a null value are skipped, so a property without a value is
							// left out of the map instead of being mapped to null.
							if (value != null)
							{
								Replication.Put(key, value);
							}
						}
					}
					catch (Exception)
					{
					}
					finally
					{
						// Closing runs whether or not reading failed, and any error from the query
						// or from Close is swallowed.
						if (obj as IResultSet != null)
						{
							try
							{
								((IResultSet)obj).Close();
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			return Replication;
		}

		private static CacheOptions BuildCacheOptions(JavaHashtable<string, string> userDefConnProps)
		{
			object result = null;
			JavaHashtable<string, string> javaHashtable = new JavaHashtable<string, string>();
			if (ShellChannel.ContainsKeyOf<Hashtable, object>(userDefConnProps, TDS.Core.TDS_Token.DecodeCachedString(typeof(TupleNode), 6, 1094182939), 213, 199))
			{
				object obj = userDefConnProps.Get("MelmeTro:CacheOptions");
				if (!Utilities.IsNullOrEmpty((string)obj))
				{
					CacheOptions.ParseCacheOptions((string)obj, javaHashtable);
				}
				// When the key is present, options are created from the parsed property text; if
				// that text is missing or empty, they are created from an empty map.
				result = CacheOptions.Create("User Defined Connection Properties", javaHashtable);
			}
			else
			{
				result = new CacheOptions();
			}
			if (ShellChannel.ContainsKeyOf<Hashtable, object>(userDefConnProps, "USESMARTINSERT", 905, 923))
			{
				string text = userDefConnProps.Get("MelmeTro:PreferStandardInserts") as string;
				if (!Utilities.IsNullOrEmpty(text))
				{
					string[] a = Utilities.SplitString(text, ',');
					// SkipDeleted is set only when one comma-separated entry equals this text,
					// ignoring case; for example "a,INSERT INTO UPDATE" sets it.
					if (Utilities.IndexOfIgnoreCase(a, "insert into update") != -1)
					{
						((CacheOptions)result).SkipDeleted = true;
					}
				}
			}
			return result as CacheOptions;
		}

		private static JoinStep FindMatchingStep(JavaArrayList<JoinStep> steps, SqlTable table)
		{
			JoinStep result = null;
			JavaArrayListEnum<JoinStep> enumerator = steps.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					JoinStep step = enumerator.Current;
					SqlTable sourceTable = step.SourceTable;
					// A null catalog or schema on the searched table matches any value, but the
					// name must always match, ignoring case. The first matching step is returned,
					// or null if none matches.
					if ((table.GetCatalog() == null || Utilities.EqualIgnoreCase(table.GetCatalog(), sourceTable.GetCatalog()))
						&& (table.GetSchema() == null || Utilities.EqualIgnoreCase(table.GetSchema(), sourceTable.GetSchema()))
						&& Utilities.EqualIgnoreCase(table.GetName(), sourceTable.GetName()))
					{
						result = step;
						break;
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					((IDisposable)enumerator).Dispose();
				}
			}
			return result;
		}

		private static JavaHashtable<string, string> ToOptionMap(SqlCollection<SqlCacheOption> options)
		{
			object result = null;
			// A null or empty collection gives null rather than an empty map. An option with no
			// value maps to the default text, and a repeated name keeps the last value.
			if (options != null && options.Size() > 0)
			{
				result = new JavaHashtable<string, string>();
				object obj = options.GetEnumerator();
				try
				{
					while (((SqlCollectionEnum<SqlCacheOption>)obj).MoveNext())
					{
						object obj2 = (obj as SqlCollectionEnum<SqlCacheOption>).Current;
						((JavaHashtable<string, string>)result).Put(StringConverter2.Normalize<string>((obj2 as SqlCacheOption).GetOpName(), 'Ƀ', 'ə'), ((SqlCacheOption)obj2).GetOpValue() ?? "CACHEOPTIONS=1,");
					}
				}
				finally
				{
					if (obj as SqlCollectionEnum<SqlCacheOption> != null)
					{
						((IDisposable)(SqlCollectionEnum<SqlCacheOption>)obj).Dispose();
					}
				}
				result = (JavaHashtable<string, string>)result;
			}
			return result as JavaHashtable<string, string>;
		}

		static ReplicateStatement()
		{
			QueryNormalizer2.RegisterResourceResolver();
			generalColumn = new SqlGeneralColumn((string)null);
			Label = StringResolver.DecodeString(9L, null, 994179686, 7);
		}
	}
}

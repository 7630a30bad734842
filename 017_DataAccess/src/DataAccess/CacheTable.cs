/*
 * Defines an upgrade step that keeps per-table cache status rows in a five-column status table and
 * answers named field lookups about them. A bound copy, made by Bind, carries the connection, data
 * access, status table and cache options that the later calls need. Replicate looks up the status
 * row for the replicated table and wraps it in an ExpressionContext. ReadField then answers each
 * field name either from that row or by computing it from the connection and the replicate
 * statement. Finish drops the status table.
 */
namespace DataAccess {
	internal sealed class CacheTable : UpgradeStep {

		/// <summary>
		/// Column layout shared by every instance, with ordinals 1 to 5; it is built once in the
		/// static constructor, and both ColumnsMatch and the Replicate query use it.
		/// </summary>
		private static EvdeFen.Sql.ColumnInfo[] statusColumns;
		private MelmeTro.core.EvdeFenConnection connection;
		private HmacSigner.AccessHolder accessHolder;

		/// <summary>
		/// RegisterResourceResolver is called before any of the column names and types are built.
		/// </summary>
		static CacheTable() {
            QueryNormalizer2.RegisterResourceResolver();
            statusColumns = new EvdeFen.Sql.ColumnInfo[] { new EvdeFen.Sql.ColumnInfo(1, ResponseParser.DecodeStringAlternate(4, 333513046, 'Þ'), ResponseParser.DecodeStringAlternate(2, 333513040, 'b'), ResponseParser.DecodeStringAlternate(2, 333513040, 'é'), ResponseParser.DecodeStringAlternate(1, 333513043, '±'), MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0092', 278969629), (string)null, 16, 250, -1, -1, false, false, false, true, true, false, false, (string)null, (string)null, (App.Messaging.PropertyMap)null), new EvdeFen.Sql.ColumnInfo(2, ResponseParser.DecodeStringAlternate(6, 333513044, '\u007F'), ResponseParser.DecodeStringAlternate(1, 333513043, 'Ë'), ResponseParser.DecodeStringAlternate(3, 333513041, '\u0083'), ResponseParser.DecodeStringAlternate(3, 333513041, 'ê'), MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'Q', 278972603), (string)null, 6, 20, -1, -1, false, false, false, true, true, false, false, (string)null, (string)null, (App.Messaging.PropertyMap)null), new EvdeFen.Sql.ColumnInfo(3, ResponseParser.DecodeStringAlternate(2, 333513040, '¯'), ResponseParser.DecodeStringAlternate(4, 333513046, 'M'), ResponseParser.DecodeStringAlternate(5, 333513047, '}'), ResponseParser.DecodeStringAlternate(7, 333513045, '\u00A0'), ReturnValueCommand.DecodeTableEntry(1079449466, 4, 1, 7L), (string)null, 6, 20, -1, -1, false, false, false, true, true, false, false, (string)null, (string)null, (App.Messaging.PropertyMap)null), new EvdeFen.Sql.ColumnInfo(4, ResponseParser.DecodeStringAlternate(2, 333513040, 'M'), ResponseParser.DecodeStringAlternate(1, 333513043, 'A'), ResponseParser.DecodeStringAlternate(8, 333513050, '§'), ResponseParser.DecodeStringAlternate(8, 333513050, '¥'), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 1, 675276147), (string)null, 16, 1, -1, -1, false, false, false, true, true, false, false, (string)null, (string)null, (App.Messaging.PropertyMap)null), new EvdeFen.Sql.ColumnInfo(5, ResponseParser.DecodeStringAlternate(3, 333513041, '\u0005'), ResponseParser.DecodeStringAlternate(1, 333513043, 'x'), ResponseParser.DecodeStringAlternate(4, 333513046, 'ô'), ResponseParser.DecodeStringAlternate(6, 333513044, '\u0081'), MelmeTro.core.ConnectionOption.DecodeString(12, 1116035857, 7), (string)null, 16, 4000, -1, -1, false, false, false, true, true, false, false, (string)null, (string)null, (App.Messaging.PropertyMap)null) };
		}

		public CacheTable() {
		}

		/// <summary>
		/// Checks only the type of the manager's first step, not this instance, so any CacheTable
		/// answers the same way.
		/// </summary>
		public override bool IsCurrent() {
            return (MelmeTro.core.StatusTableUpgradeManager.GetFirstStep() as CacheTable) != null;
        }

		public override bool ColumnsMatch(EvdeFen.Sql.ColumnInfo[] columns) {
			return UpgradeStep.ColumnsEqual(statusColumns, columns);
		}

		/// <summary>
		/// Returns a new bound instance and leaves the receiver unchanged. Finish, Replicate and
		/// ReadField read accessHolder and connection, so they need an instance from Bind: on one
		/// built by the public constructor, accessHolder is null and Finish or Replicate throws
		/// NullReferenceException.
		/// </summary>
		public override UpgradeStep Bind(MelmeTro.core.EvdeFenConnection conn, EvdeFen.Sql.IDataAccess query, EvdeFen.Sql.SqlTable statusTable, MelmeTro.core.CacheOptions cacheOptions) {
            CacheTable manager = new CacheTable() { accessHolder = new HmacSigner.AccessHolder() { dataAccess = query } };
            manager.statusTable = statusTable;
            manager.connection = conn;
            manager.cacheOptions = cacheOptions;
            return manager as CacheTable;
		}

		public override void Finish() {
			App.Messaging.TableHelper.DropTable(accessHolder.dataAccess, statusTable);
		}

		/// <summary>
		/// Fills a format template with the key built from statusColumns and the status table's
		/// full name, then binds the replicated table's name as a single varchar parameter.
		/// </summary>
		public override ExpressionContext Replicate(EvdeFen.Sql.SqlReplicateStatement replicateStatement, string cacheStatement, string cacheKeyStatement) {
			string sql = MelmeTro.core.Utilities.FormatString(MelmeTro.Formatters.toitalic.Ⴃ(991531980, '\u0092', 4), new string[] { UpgradeStep.BuildColumnKey(statusColumns), statusTable.GetFullName() });
			EvdeFen.Sql.QueryParameterCollection parm = new EvdeFen.Sql.QueryParameterCollection();
			parm.Add(new EvdeFen.Sql.QueryParameter(ResponseParser.DecodeStringFromTable(5, 851939181, 'U'), EvdeFen.Sql.ColumnInfo.DATA_TYPE_VARCHAR, replicateStatement.GetTable().GetName()));
			object oldStatuses = UpgradeStep.QueryValues(accessHolder.dataAccess, sql, parm);
			// Any result that is not an object array, such as no matching row, yields null, so
			// callers must handle a null context.
			if (!(oldStatuses is object[])) {
				return null;
			}
			// The context pairs the row with statusColumns, so Values[i] is read in the order of
			// that layout.
			ExpressionContext result = new ExpressionContext(statusColumns, (object[])oldStatuses);
			result.SetNegatedCondition(this);
			result.SetReplicateStatement(replicateStatement);
			return result;
		}

		/// <summary>
		/// Each name is checked in turn, and the first match wins. Some names are computed from the
		/// connection and the statement's text or key; others come straight from the row, at Values
		/// indexes 1 to 4. One name yields null, and any other name throws.
		/// </summary>
		public override object ReadField(string name, ExpressionContext result) {
			// Combines three parts: the statement's cache key, the connection string and the
			// driver options, each computed the same way as the separate names below.
			if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 5, 675263642), 'Ə', 'ǡ')) {
				string connectionString = CacheLoader.BuildConnectionString(connection) as string;
				string driverOptions = CacheLoader.ResolveDriverOptions(connection) as string;
				return CacheLoader.BuildCacheKey(GetCacheKey(result.GetReplicateStatement()), connectionString, driverOptions);
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(2, 851942326, '×'), 'ψ', 'Φ')) {
				return GetCacheKey(result.GetReplicateStatement());
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(3L, null, 994173675, 6), 'ȿ', 'ɑ')) {
				return CacheLoader.BuildConnectionString(connection);
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(11, 1116035809, 5), '\u0016', 'x')) {
				return CacheLoader.ResolveDriverOptions(connection);
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079446851, 30, 7, 4L), '͞', '̰')) {
				return GetStatementText(result.GetReplicateStatement());
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u000C', 278972598), 'Ą', 'Ū')) {
				return result.Values[1];
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079449467, 1, 0, 3L), 'k', '\u0005')) {
				return result.Values[2];
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 6, 675276148), 'ͼ', '̒')) {
				return result.Values[3];
			}
			if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(1, 1116035870, 8), '̢', '͌')) {
				return result.Values[4];
			}
			// Casts Values[4] to string before parsing, so this value must be a string or null.
			if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'ò', 278965455), '9', 'W')) {
				return ParseCacheOption((string)result.Values[4]);
			}
			if (name.Equals(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '&', 278972581))) {
				return null;
			}
			throw new System.Exception(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '~', 278984119));
		}

		/// <summary>
		/// Returns 0 when options is null or lacks the marker; otherwise it parses the text that
		/// follows the marker. For example, if the marker starts at index 10 and is 6 characters
		/// long, parsing begins at index 16.
		/// </summary>
		private static int ParseCacheOption(string options) {
			int cacheOptionIndex = 0;
			System.ICloneable cacheOptionString = ResponseParser.DecodeStringAlternate(8, 333529680, 'o');
			if (((options as string) != null)) {
				int startIndex = IndexEncoder.IndexOfSequence<string, string>((options as string), (cacheOptionString as string), 638, 609);
				if ((startIndex > -1)) {
					string cacheOption = MelmeTro.core.j2cs.Converter.GetSubstring(options, (startIndex + execmodel.ExistsExecutor.ParseOrLength<string>((cacheOptionString as string), 'Ȩ', 'Ȝ')));
					cacheOptionIndex = MelmeTro.core.Utilities.GetValueAsInt((cacheOption as string), 0);
				}
			}
			return cacheOptionIndex;
		}

		/// <summary>
		/// Empties the clone's options before building the SQL, so the normalized text does not
		/// change with cache options.
		/// </summary>
		private static string GetStatementText(EvdeFen.Sql.SqlReplicateStatement replicate) {
            EvdeFen.Sql.SqlReplicateStatement cacheStatement = (EvdeFen.Sql.SqlReplicateStatement)replicate.Clone();
            cacheStatement.SetOptions(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlCacheOption>());
			return CacheLoader.NormalizeKey(CacheLoader.BuildSql(cacheStatement)) as string;
		}

		/// <summary>
		/// An option value given on the statement is used as the key directly. Only when there is
		/// none is a hash computed, from a clone whose options are emptied, so the same statement
		/// gets the same key whatever its other cache options.
		/// </summary>
		private static string GetCacheKey(EvdeFen.Sql.SqlReplicateStatement replicate) {
			string options = CacheLoader.ExtractOptionValue(replicate.GetOptions()) as string;
			if (options == null) {
				EvdeFen.Sql.SqlReplicateStatement cacheStatement = (EvdeFen.Sql.SqlReplicateStatement)replicate.Clone();
				cacheStatement.SetOptions(new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlCacheOption>());
				options = CacheLoader.ComputeStatementHash(cacheStatement) as string;
			}
			return options;
		}
	}
}

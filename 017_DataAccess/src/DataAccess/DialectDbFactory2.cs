/*
 * Describes one SQL dialect: column type names, a fixed default driver name, identifier quoting
 * with double quotes, and support for LIMIT but not for TOP or OFFSET. All instances share one
 * static Dialect object, which GetDialect returns and NormalizeQuery hands to the SQL builder.
 * GetMergeStatement walks the column list once and fills the match, update, insert and source
 * clauses side by side, then joins them into a single MERGE statement. CreateRenameStatement
 * always throws.
 */
using System.Data;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess {
	internal sealed class DialectDbFactory2:DbFactory{
		/// <summary>
		/// Because this field is static, every instance and every clone made by CloneInternal share
		/// one dialect object.
		/// </summary>
		private static Dialect dialect=new DB2Dialect();

		#region DbFactory Members
		public override Dialect GetDialect(){
			return dialect;
		}

		public override string CreateDbBigIntColumn(){
			return "BIGINT";
		}

		public override string CreateDbDateTimeColumn(){
			return "TIMESTAMP";
		}

		public override string CreateDbDecimalColumn(int precision, int scale){
			return "DECIMAL("+precision+","+scale+")";
		}

		protected internal override int GetMaxPrecision(){
			// This is the decimal precision bound reported to the base class;
			// CreateDbDecimalColumn itself does not enforce it.
			return 31;
		}

		public override string CreateDbDoubleColumn(){
			return "DOUBLE";
		}

		public override string CreateDbIntColumn(){
			return "INTEGER";
		}

		public override string CreateDbSmallIntColumn(){
			return "SMALLINT";
		}

		public override string CreateDbBooleanColumn(){
			return "SMALLINT";
		}

		public override string CreateDbTextColumn(){
			return "VARCHAR";
		}

		public override string CreateDbTextColumn(bool isLong, int size){
			// isLong is ignored here, so a size of 255 gives VARCHAR(255).
			return "VARCHAR(" + size + ")";
		}

		public override string CreateDbTimeColumn(){
			return "TIME";
		}

		public override string GetDefaultDriver(){
			return "com.ibm.db2.jcc.DB2Driver";
		}

		public override string GetIdentifierQuotePattern(){
			return "\"$\"";
		}

		protected internal override DbFactory CloneInternal() {
			return new DialectDbFactory2();
		}

		public override object NormalizeValue(object val, System.Data.DbType type){
			return val;
		}

		public override bool IsLimitSupport(){
			return true;
		}

		public override bool IsTopSupport(){
			return false;
		}

		public override bool IsOffsetSupport(){
			return false;
		}

		public override string CreateRenameStatement(string table, string newname){
			// This always throws, so callers cannot get a rename statement from this factory.
			throw ExceptionHelper.CreateException(404);
		}

		public override string NormalizeQuery(EvdeFen.Sql.SqlParser parser){
			EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder(GetDialect());
			builder.SetBuildOptions(GetRebuildOptions());
			return builder.Build(parser.GetStatement()) as string;
		}

		#region MERGE methods
		public override string GetDbMinVersionOfMergeSupport() {
			return null;
		}

		/// <summary>
		/// mergeKeys lists every column of the row in order, and mergeKeyIndices holds the
		/// positions of the key columns within that list. mergeType is placed verbatim inside USING
		/// ( ) and aliased S, while the target table is aliased T.
		/// </summary>
		public override string GetMergeStatement(string table, string mergeType, JavaArrayList<string> mergeKeys, int[] mergeKeyIndices) {
			ByteBuffer updSetClauseStream = new ByteBuffer();
			ByteBuffer insertColClauseStream = new ByteBuffer();
			ByteBuffer mergeMatchClauseStream = new ByteBuffer();
			ByteBuffer mergeSourceClauseStream = new ByteBuffer();
			// For example, columns A, B and C with indices {0} give ON T.A=S.A, SET B=S.B,C=S.C,
			// INSERT (A,B,C) and VALUES (S.A,S.B,S.C), with each name passed through
			// QuoteColumnName.
			for (int i = 0; i < mergeKeys.Size(); ++i) {
				string column = (string)mergeKeys.Get(i);

				if (insertColClauseStream.Length > 0)
					insertColClauseStream.Append(",");
				insertColClauseStream.Append(QuoteColumnName(column));

				bool isMergeKeyCol = false;
				// Every index is checked, so a position listed twice adds its equality to the ON
				// condition twice.
				for (int k = 0; k < mergeKeyIndices.Length; k++) {
					if (mergeKeyIndices[k] == i) {
						isMergeKeyCol = true;
						if (mergeMatchClauseStream.Length > 0)
							mergeMatchClauseStream.Append(" AND ");
						mergeMatchClauseStream.Append("T.").Append(QuoteColumnName(column)).Append("=S.").Append(QuoteColumnName(column));
					}
				}

				// Key columns are kept out of the SET list because they are the columns used for
				// matching.
				if (!isMergeKeyCol) {
					if (updSetClauseStream.Length > 0)
						updSetClauseStream.Append(",");
					updSetClauseStream.Append(QuoteColumnName(column)).Append("=S.").Append(QuoteColumnName(column));
				}

				if (mergeSourceClauseStream.Length > 0)
					mergeSourceClauseStream.Append(",");
				mergeSourceClauseStream.Append("S.").Append(QuoteColumnName(column));
			}

			// When all columns are keys, the SET part is omitted and the text goes straight from
			// WHEN MATCHED THEN UPDATE to WHEN NOT MATCHED. An empty index array leaves nothing
			// after ON.
			return string.Concat(new string[] {
				"MERGE INTO ",
				table,
				" T USING (",

				mergeType,

				") S ON ",

				mergeMatchClauseStream.ToString(),

				" WHEN MATCHED THEN UPDATE",

				(updSetClauseStream.Length > 0) ? " SET " + updSetClauseStream.ToString() : "",

				" WHEN NOT MATCHED THEN INSERT (",

				insertColClauseStream.ToString(),

				") VALUES (",

				mergeSourceClauseStream.ToString(),

				")"
			});
		}
		#endregion MERGE methods
		#endregion
	}
}

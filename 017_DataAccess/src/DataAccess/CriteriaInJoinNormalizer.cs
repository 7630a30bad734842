/*
 * Runs the NormalizationOptions.CriteriaInJoin step by passing query statements that pass
 * IsNormalizable, together with the metadata and the errors list, to a new QueryNormalizer4. The
 * static constructor registers the resource resolver once, before the type is first used.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class CriteriaInJoinNormalizer : StatementNormalizerBase
	{
		
		public CriteriaInJoinNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.CriteriaInJoin, metadata)
		{
			this.errorHolder.Ⴅ = (errors as IList<Exception>);
		}

		
		static CriteriaInJoinNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		
		protected internal override void ApplyNormalization(SqlStatement statement)
		{
			// A new normalizer is made on every call, and it is given the errors list assigned in
			// the constructor.
			QueryNormalizer4 normalizer = new QueryNormalizer4(null, this.errorHolder.Ⴅ);
			// The cast throws InvalidCastException for a statement that is not a
			// SqlQueryStatement, and nothing here catches it.
			normalizer.Do_normalize((SqlQueryStatement)statement, this.Metadata);
		}

		
		protected internal override bool NeedsNormalization(SqlStatement statement)
		{
			bool result = StatementNormalizerBase.IsNormalizable(statement);
			return result;
		}

		
		private Community.CsharpSqlite.SQLiteClient.SqliteRowUpdatingEventArgs.Ⴃ errorHolder;

		
		[StructLayout(LayoutKind.Auto)]
		internal struct BitBuffer
		{
			
			internal uint[] Words;
		}
	}
}

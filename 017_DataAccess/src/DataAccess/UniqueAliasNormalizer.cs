/*
 * Runs the NormalizationOptions.UniqueAlias step by passing normalizable query statements, the
 * metadata and the errors list to a new ColumnNormalizer. GetLocalName returns reader.LocalName
 * only when key XOR check equals 93, and null otherwise.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;
using System.Xml;

namespace DataAccess
{
	internal sealed class UniqueAliasNormalizer : StatementNormalizerBase
	{
		
		public UniqueAliasNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.UniqueAlias, metadata)
		{
			this.TableErrors = errors;
		}

		
		protected internal override void ApplyNormalization(SqlStatement statement)
		{
			ColumnNormalizer normalizer = new ColumnNormalizer(null, TableErrors);
			// The cast throws InvalidCastException for a statement that is not a
			// SqlQueryStatement, and nothing here catches it.
			normalizer.Do_normalize((SqlQueryStatement)statement, this.Metadata);
		}

		
		protected internal override bool NeedsNormalization(SqlStatement statement)
		{
			bool result = StatementNormalizerBase.IsNormalizable(statement);
			return result;
		}

		
		internal static string GetLocalName<T0>(T0 reader, short key, char check) where T0 : XmlReader
		{
			if ((key ^ check) - 93 == 0)
			{
				return reader.LocalName;
			}
			return null;
		}

		
		static UniqueAliasNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		
		/// <summary>
		/// Holds two short values; the empty constructor leaves both at zero.
		/// </summary>
		internal sealed class IndexPair
		{
			
			internal short First;

			
			internal short Second;

			
			internal IndexPair()
			{
			}
		}
	}
}

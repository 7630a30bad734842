/*
 * Runs the NormalizationOptions.AppendNestedQueryTableName step: statements accepted by
 * IsNormalizable are cast to SqlQueryStatement and run through a new SqlQueryNormalizer with the
 * stored errors list and the base metadata.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class NestedTableNameNormalizer : StatementNormalizerBase
	{

		private IList<Exception> errorList;

		public NestedTableNameNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.AppendNestedQueryTableName, metadata)
		{
			errorList = errors;
		}

		static NestedTableNameNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal override void ApplyNormalization(SqlStatement statement)
		{
			// The normalizer is held as PipelineBase and used through an as-cast to
			// QryNormalizePipeLine; if that cast yields null, the call throws
			// NullReferenceException.
			PipelineBase normalizer = new SqlQueryNormalizer(null, this.errorList);
			(normalizer as QryNormalizePipeLine).Do_normalize((SqlQueryStatement)statement, base.Metadata);
		}

		protected internal override bool NeedsNormalization(SqlStatement statement)
		{
			bool result = StatementNormalizerBase.IsNormalizable(statement);
			return result;
		}

		/// <summary>
		/// Sets CommandTimeout only when key XOR check equals 94; otherwise the command is left as
		/// it is.
		/// </summary>
		internal static void SetCommandTimeout<T0>(T0 command, int timeout, short key, char check) where T0 : DbCommand
		{
			if ((key ^ check) - 94 == 0)
			{
				command.CommandTimeout = timeout;
			}
		}

		/// <summary>
		/// Fills buffer only when key XOR check equals 112; otherwise buffer is left untouched.
		/// </summary>
		internal static void FillRandomBytes<T0>(T0 generator, byte[] buffer, int key, int check) where T0 : RandomNumberGenerator
		{
			if ((key ^ check) - 112 == 0)
			{
				generator.GetBytes(buffer);
			}
		}
	}
}

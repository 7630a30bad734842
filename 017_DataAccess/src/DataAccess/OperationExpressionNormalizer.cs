/*
 * Runs the NormalizationOptions.OperationExpression step on every statement: the statement is
 * wrapped in a SqlParser and handed to a new SqlExpressionRewriter2, and any exception is recorded
 * in the errors list.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class OperationExpressionNormalizer : StatementNormalizerBase
	{

		public OperationExpressionNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.OperationExpression, metadata)
		{
			// errorHolder is created by its field initializer, which runs before this body, so
			// this assignment never meets a null holder.
			this.errorHolder.Exceptions = (IList<Exception>)errors;
		}

		static OperationExpressionNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal override void ApplyNormalization(SqlStatement statement)
		{
			try
			{
				new SqlExpressionRewriter2().Modify(new SqlParser(statement));
			}
			catch (Exception ex)
			{
				errorHolder.Exceptions.Add(ex);
			}
		}

		protected internal override bool NeedsNormalization(SqlStatement statement)
		{
			return true;
		}

		private ContextHolder.ExceptionHolder errorHolder = new ContextHolder.ExceptionHolder();
	}
}

/*
 * Holds one batched statement: the parser for its staging INSERT, its parameters, and the outcome
 * that BatchOperationManager.ExecuteGroup writes back. That outcome is the affected rows (0 until
 * set, 1 on success) and any error.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class BatchItem
	{
		public BatchItem(SqlParser parser, QueryParameterCollection parameters)
		{
			this.parser = parser;
			this.parameters = parameters;
			this.affectedRows = 0;
		}

		public SqlParser GetParser()
		{
			return this.parser;
		}

		public void SetAffectedRows(int affectedRows)
		{
			this.affectedRows = affectedRows;
		}

		public void SetError(Exception error)
		{
			this.error = error;
		}

		public int GetAffectedRows()
		{
			return this.affectedRows;
		}

		public Exception GetError()
		{
			return this.error;
		}

		public QueryParameterCollection GetParameters()
		{
			return this.parameters;
		}

		private SqlParser parser;

		private QueryParameterCollection parameters;

		private int affectedRows;

		private Exception error;
	}
}

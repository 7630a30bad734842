/*
 * Keeps a SQL warning's message, SQL state, vendor code and cause in one
 * TraceEventMapper.LogContext. Each constructor chains down to one of the two full constructors,
 * and the getters read those fields back.
 */
using System;
using DataAccess;

namespace EvdeFen.Sql
{
	public class SQLWarning
	{
		private TraceEventMapper.LogContext state = new TraceEventMapper.LogContext();

		/// <summary>
		/// Unlike the four-argument constructor, this one never assigns Exception, so the two- and
		/// one-argument forms that chain here never set it either.
		/// </summary>
		public SQLWarning(string reason, string sqlState, int vendorCode)
		{
			state.Text = reason;
			state.Category = sqlState as string;
			state.Index = vendorCode;
		}

		public SQLWarning(string reason, string sqlState)
			: this(reason, sqlState, 0)
		{
		}

		public SQLWarning(string reason)
			: this(reason, null, 0)
		{
		}

		public SQLWarning()
			: this(null, null, 0, null)
		{
		}

		public SQLWarning(Exception cause)
			: this(null, null, 0, cause)
		{
			// The chained constructor stores a null reason, so this replaces it with the cause's
			// ToString() text, or null when cause is null.
			state.Text = cause == null ? null : cause.ToString();
		}

		public SQLWarning(string reason, Exception cause)
			: this(reason, null, 0, cause)
		{
		}

		public SQLWarning(string reason, string sqlState, Exception cause)
			: this(reason, sqlState, 0, cause)
		{
		}

		public SQLWarning(string reason, string sqlState, int vendorCode, Exception cause)
		{
			state.Text = reason as string;
			state.Category = sqlState;
			state.Index = vendorCode;
			state.Exception = cause;
		}

		public string GetMessage()
		{
			return state.Text as string;
		}

		public Exception GetCause()
		{
			return state.Exception;
		}

		public string GetSQLState()
		{
			return state.Category;
		}

		public int GetErrorCode()
		{
			return state.Index;
		}
	}
}

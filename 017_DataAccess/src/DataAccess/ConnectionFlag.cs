/*
 * Holds an integer flag and decides, per connection and query, whether that flag applies.
 * `EvaluateFlag` returns any stored value other than `OneValue` unchanged. A stored `OneValue`
 * survives only when both checked connection properties are empty, the statement is a SELECT or
 * GETDELETED, and a third connection property parses above 1. The static `TrueValue` and
 * `FalseValue` instances wrap `OneValue` and `ZeroValue`.
 */
using System;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class ConnectionFlag
	{
		public int EvaluateFlag(IDataConnection connection, SQLQuery query)
		{
			// Only the `OneValue` case goes through the checks below, so a `ZeroValue` flag or any
			// other number is returned as is.
			if (this.value != ConnectionFlag.OneValue)
			{
				return this.value;
			}
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(connection.GetConnectionProperty(StringResolver.DecodeString(0L, null, 994150464, 7))))
			{
				return ConnectionFlag.ZeroValue;
			}
			if (!MelmeTro.core.Utilities.IsNullOrEmpty(connection.GetConnectionProperty(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 3, 675253571))))
			{
				return ConnectionFlag.ZeroValue;
			}
			StatementType statementType = query.GetQuery().GetStatementType();
			if (statementType != StatementType.SELECT && statementType != StatementType.GETDELETED)
			{
				return ConnectionFlag.ZeroValue;
			}
			// A missing or unparsable property counts as 5 and keeps the flag; a value of 0 or 1
			// clears it.
			if (ConnectionFlag.ParseIntOrDefault(connection.GetConnectionProperty(ReturnValueCommand.DecodeTableEntry(1079470218, 9, 3, 1L)), 5) <= 1)
			{
				return ConnectionFlag.ZeroValue;
			}
			return this.value;
		}

		/// <summary>
		/// A failed parse yields the default instead of throwing, so `EvaluateFlag` never fails on
		/// a bad property string.
		/// </summary>
		protected internal static int ParseIntOrDefault(string text, int defaultValue)
		{
			int result;
			try
			{
				result = MelmeTro.core.Utilities.GetValueAsInt(text, defaultValue);
			}
			catch (Exception)
			{
				result = defaultValue;
			}
			return result;
		}

		public ConnectionFlag(int value)
		{
			this.value = value;
		}

		protected internal ConnectionFlag() : this(ConnectionFlag.ZeroValue)
		{
		}

		static ConnectionFlag()
		{
			// The resolver is registered before the static fields are set and the shared instances
			// are built.
			QueryNormalizer2.RegisterResourceResolver();
			ConnectionFlag.ZeroValue = 0;
			ConnectionFlag.OneValue = 1;
			ConnectionFlag.TrueValue = new ConnectionFlag(ConnectionFlag.OneValue);
			ConnectionFlag.FalseValue = new ConnectionFlag(ConnectionFlag.ZeroValue);
		}

		public static int ZeroValue;

		public static int OneValue;

		public static ConnectionFlag TrueValue;

		public static ConnectionFlag FalseValue;

		private int value;
	}
}

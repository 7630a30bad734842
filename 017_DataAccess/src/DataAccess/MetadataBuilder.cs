using System;
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
    internal sealed partial class MetadataBuilder
    {
        public static string ConfigText01;
        public static string CatalogFilter;
        public static string ConfigText03;
        public static string CatalogKey;
        public static string ConfigText05;
        public static string CatalogName2;
        public static string ColumnFilter;
        public static string CatalogKey3;
        public static string CatalogName;
        public static string ConfigText10;
        public static string ConfigText11;
        public static string ConfigText12;
        public static string ConfigText13;
        public static string ConfigText14;
        public static string ConfigText15;
        public static string ConfigText16;
        public static string ConfigText17;
        public static string ConfigText18;
        public static string ConfigText19;
        public static string ConfigText20;
        public static string CatalogKey2;
        public static string ConfigText22;
        public static string ConfigText23;
        public static string ColumnKey;
        public static string ConfigText25;
        public static string ConfigText26;
        public static string ConfigText27;
        public static string ConfigText28;
        public static string ConfigText29;
        public static string ConfigText30;
        public static string ColumnNameKeyA;
        public static string ConfigText32;
        public static string ConfigText33;
        public static string ConfigText34;
        public static string ConfigText35;
        public static string ConfigText36;
        public static string CatalogParamName;
        public static string ConfigText38;
        public static string ConfigText39;
        public static string ColumnParamErrorName;
        public static string ConfigText41;
        public static string ConfigText42;
        public static string ColumnNameKeyB;
        public static string ConfigText44;
        public static string ConfigText45;
        public static string ConfigText46;
        public static string ConfigText47;
        public static string ConfigText48;
        public static string ColumnNameKeyC;
        public static string ConfigText50;
        public static string ConfigText51;
        public static string ColumnKeyPrefix;
        public static string ConfigText53;
        public static string ColumnNameSuffix;
        public static string ConfigText55;
        public static string CatalogNameKey;
        public static string ConfigText57;
        public static string ConfigText58;
        public static string ConfigText59;
        private static int CodeSlotOne;
        private static int CodeSlotTwo;
        private static int CodeSlotThree;
        private static int CodeSlotFour;
        private static int CodeSlotFive;
        private static int CodeSlotSix;
        private static int CodeSlotSeven;
        private static int CodeSlotEight;
        private static int ColumnOrdinal09;
        private static int ColumnOrdinal10;
        private static int ColumnOrdinal11;
        private static ResultRow[] ColumnDescriptors;

        #region Methods

		/// <summary>
		/// Comparison is case-insensitive against a fixed set of static keys, so all of these
		/// fields must be initialised before this is called. Matching any single key returns true.
		/// </summary>
		public static bool MatchesKnownKey(string a)
		{
			return MelmeTro.core.Utilities.EqualIgnoreCase(CatalogFilter, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText03, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(CatalogKey3, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(CatalogName, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText12, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText18, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText25, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText26, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ColumnNameKeyA, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText32, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText33, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText34, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText38, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText39, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText44, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ColumnParamErrorName, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText45, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText46, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ColumnNameKeyC, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ColumnNameSuffix, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(ConfigText55, a)
				|| MelmeTro.core.Utilities.EqualIgnoreCase(CatalogNameKey, a);
		}

		public static ITDSResult BuildParameterizedResult(DaemonDataSource dataSource, TDS_ParameterData[] parameters, DateTime timestamp, SqlTable table)
		{
			string firstValue = null;
			string secondValue = null;
			// An empty parameter array leaves both values null, and the result is built with only
			// the table's catalog.
			for (int index = 0; index < parameters.Length; index++)
			{
				string paramName = parameters[index].ParamName;
				if (!MelmeTro.core.Utilities.IsNullOrEmpty(paramName))
				{
					if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, ConfigText10))
					{
						// The direct cast throws InvalidCastException if the parameter value is
						// not a string; a null value passes through as null.
						firstValue = (string)parameters[index].Value;
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, ConfigText11))
					{
						secondValue = (string)parameters[index].Value;
					}
				}
				else if (index == 0)
				{
					firstValue = (string)parameters[index].Value;
				}
				else if (index == 1)
				{
					secondValue = (string)parameters[index].Value;
				}
			}
			// The schema slot is always null here; the two gathered values fill the last two name
			// positions.
			return CollectSchemaResult(dataSource, table.GetCatalog(), null, firstValue, secondValue, timestamp) as ITDSResult;
		}

		public static ITDSResult BuildCatalogResult(DaemonDataSource dataSource, TDS_ParameterData[] parameters, DateTime timestamp, SqlTable table)
		{
			string schemaValue = null;
			string tableValue = null;
			string nameValue = null;
			for (int index = 0; index < parameters.Length; index++)
			{
				string paramName = parameters[index].ParamName;
				// Parameter names are matched here without the null-or-empty check used elsewhere,
				// so unnamed parameters are never picked up positionally in this builder; only a
				// parameter named like CatalogName2 is read.
				if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, CatalogName2))
				{
					nameValue = (string)parameters[index].Value;
				}
			}
			// The schema and table slots are always passed as null because nothing in the loop
			// assigns them; only the name slot can carry a value.
			return CollectSchemaResult(dataSource, table.GetCatalog(), schemaValue, tableValue, nameValue, timestamp) as ITDSResult;
		}

		public static ITDSResult BuildColumnResult(DataModelBase model, SqlExecStatement statement)
		{
			string keyValue = null;
			string nameValue = null;
			string filterValue = null;
			string unusedValue = null;
			// Each recognised column overwrites any earlier one with the same name, so the last
			// matching column in the statement wins.
			foreach (SqlColumn column in statement.GetColumns())
			{
				if (MelmeTro.core.Utilities.EqualIgnoreCase(CatalogKey, column.GetColumnName()))
				{
					keyValue = column.GetValueExpr().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(2, 333513040, 'ø'));
				}
				else if (MelmeTro.core.Utilities.EqualIgnoreCase(CatalogName2, column.GetColumnName()))
				{
					nameValue = column.GetValueExpr().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(0, 333513042, 'í'));
					// Replacements are checked in order, and only the first matching sequence
					// rewrites the name; later checks are skipped once one matches.
					if (IndexEncoder.IndexOfSequence<string, string>(nameValue, ReturnValueCommand.DecodeTableEntry(1079459810, 10, 0, 14L), 336, 335) != -1)
					{
						nameValue = ReturnValueCommand.DecodeTableEntry(1079459808, 21, 2, 2L);
					}
					else if (IndexEncoder.IndexOfSequence<string, string>(nameValue, ResponseParser.DecodeStringFromTable(3, 851964700, '¢'), 298, 309) != -1)
					{
						nameValue = ResponseParser.DecodeStringFromTable(2, 851964701, '{');
					}
				}
				else if (MelmeTro.core.Utilities.EqualIgnoreCase(ColumnFilter, column.GetColumnName()))
				{
					filterValue = column.GetValueExpr().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(7, 333513045, '®'));
				}
			}
			// unusedValue is never assigned and is always passed as null.
			return (ITDSResult)CollectCatalogResult(model, filterValue, keyValue, unusedValue, nameValue);
		}

		public static ITDSResult BuildNamedResult(DaemonDataSource dataSource, TDS_ParameterData[] parameters, DateTime timestamp, SqlTable table)
		{
			string firstValue = null;
			string secondValue = null;
			string thirdValue = null;
			for (int index = 0; index < parameters.Length; index++)
			{
				string paramName = parameters[index].ParamName;
				// Named and positional parameters can be mixed. Whichever parameter is processed
				// later for the same slot wins, so a named value at index 2 overrides an unnamed
				// one at index 0 that also targeted the first slot.
				if (!MelmeTro.core.Utilities.IsNullOrEmpty(paramName))
				{
					if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, CatalogKey))
					{
						firstValue = (string)parameters[index].Value;
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, ConfigText05))
					{
						secondValue = (string)parameters[index].Value;
					}
					else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(paramName, CatalogName2))
					{
						thirdValue = (string)parameters[index].Value;
					}
				}
				else if (index == 0)
				{
					firstValue = (string)parameters[index].Value;
				}
				else if (index == 1)
				{
					secondValue = (string)parameters[index].Value;
				}
				else if (index == 2)
				{
					thirdValue = (string)parameters[index].Value;
				}
			}
			return CollectSchemaResult(dataSource, table.GetCatalog(), firstValue, secondValue, thirdValue, timestamp) as ITDSResult;
		}
		#endregion Methods
    }
}

/*
 * Rewrites a two-parameter formula column (a format string and a source expression) into SQL
 * arithmetic that packs several named parts of the source into one number. MapColumn picks the
 * parts from the format: six fixed formats each give a chain of three to five parts, a format
 * without a separator names one part, and any other format must split into exactly two parts.
 * BuildPart turns each part name into a formula call whose arguments are one of nine string
 * literals and the source. Combine folds the parts left to right as high * multiplier + low.
 * Callers are expected to check IsMappable before MapColumn, which casts without checking.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using TDS.Core;
using EvdeFen.Functions;

namespace DataAccess
{
	/// <summary>
	/// Column mapper with no instance state; all shared literals are static and assigned once.
	/// </summary>
	internal sealed class FormulaColumnTranslator : IColumnExpressionMapper
	{
		/// <summary>
		/// One string literal per recognised part name, assigned only in the static constructor;
		/// BuildPart picks exactly one of these as the first call argument.
		/// </summary>
		private static SqlValueExpression PartValue1;
		private static SqlValueExpression PartValue2;
		private static SqlValueExpression PartValue3;
		private static SqlValueExpression PartValue4;
		private static SqlValueExpression PartValue5;
		private static SqlValueExpression PartValue6;
		private static SqlValueExpression PartValue7;
		private static SqlValueExpression PartValue8;
		private static SqlValueExpression PartValue9;
		/// <summary>
		/// Numeric literals used by Combine to scale the higher part before the lower part is
		/// added; DefaultMultiplier joins inner steps and AlternateMultiplier joins the last step
		/// of some chains.
		/// </summary>
		private static SqlValueExpression AlternateMultiplier;
		private static SqlValueExpression DefaultMultiplier;

		static FormulaColumnTranslator()
		{
			// Called before any literal is built, so the registration is in place when the string
			// lookups below run.
			QueryNormalizer2.RegisterResourceResolver();
			PartValue1 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, StringResolver.DecodeString(13L, null, 994177073, 6)));
			PartValue2 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, MelmeTro.Formatters.toitalic.Ⴃ(991533347, '\u0005', 4)));
			PartValue3 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.urldecode), 5, 1094184878)));
			PartValue4 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, MelmeTro.Formatters.toitalic.Ⴃ(991533357, 'Î', 5)));
			PartValue5 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, ReturnValueCommand.DecodeTableEntry(1079468939, 9, 3, 13L)));
			PartValue6 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 7, 675282740)));
			PartValue7 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, ResponseParser.DecodeStringAlternate(2, 333531969, '\u009E')));
			PartValue8 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, StringResolver.DecodeString(9L, null, 994180592, 8)));
			PartValue9 = new SqlValueExpression(new SqlValue(SqlValueType.STRING, ReturnValueCommand.DecodeTableEntry(1079432988, 29, 2, 0L)));
			AlternateMultiplier = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675244461)));
			DefaultMultiplier = new SqlValueExpression(new SqlValue(SqlValueType.NUMBER, TDS_Token.DecodeCachedString(typeof(ႷႥႷႤ), 6, 1094136498)));
		}

		/// <summary>
		/// Takes one of three paths: a fixed multi-part format, a single part, or a two-part split.
		/// Only the outermost result gets an alias, which is either the column's own alias or a
		/// fixed default name.
		/// </summary>
		public SqlExpression MapColumn(SqlColumn column)
		{
			// Direct cast: any column other than a SqlFormulaColumn throws here, which is why
			// IsMappable is checked first.
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			// Parameter 0 is evaluated to get the format string, which selects one of the three
			// paths.
			string format = formula.GetParameters().Get(0).Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(6, 333513044, 's'));
			// Parameter 1 is passed unchanged as the second argument of every part call.
			SqlExpression source = formula.GetParameters().Get(1) as SqlExpression;

			// Three parts: (a * DefaultMultiplier + b) * AlternateMultiplier + c.
			if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u008D', 278937995), 'ǔ', 'ƺ'))
			{
				SqlFormulaColumn second = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533346, '\u001F', 5), source);
				SqlFormulaColumn third = BuildPart(StringResolver.DecodeString(3L, null, 994177079, 0), source);
				SqlFormulaColumn fourth = BuildPart(ReturnValueCommand.DecodeTableEntry(1079432986, 3, 4, 13L), source);
				// Inner Combine calls take no alias and return bare expressions, so only the outer
				// call produces a named column.
				return Combine(Combine(second, third, DefaultMultiplier), fourth, AlternateMultiplier,
					formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(12L, null, 994180781, 8));
			}

			// Four parts: ((a * D + b) * D + c) * A + d, with D and A the two multipliers.
			if (SmpSessionTable.KeysEqual<string, string>(format, ReturnValueCommand.DecodeTableEntry(1079432971, 26, 7, 14L), 'ű', 'ğ'))
			{
				SqlFormulaColumn first = BuildPart(TDS_Token.DecodeCachedString(typeof(TRIM), 6, 1094184877), source);
				SqlFormulaColumn second = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533351, '·', 0), source);
				SqlFormulaColumn third = BuildPart(StringResolver.DecodeString(12L, null, 994177072, 7), source);
				SqlFormulaColumn fourth = BuildPart(ReturnValueCommand.DecodeTableEntry(1079432984, 1, 6, 10L), source);
				return Combine(Combine(Combine(first, second, DefaultMultiplier), third, DefaultMultiplier), fourth, AlternateMultiplier,
					formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(5L, null, 994180775, 2));
			}

			// Three parts, all joined with DefaultMultiplier: (a * D + b) * D + c.
			if (SmpSessionTable.KeysEqual<string, string>(format, StringResolver.DecodeString(8L, null, 994084980, 8), 'a', '\u000F'))
			{
				SqlFormulaColumn first = BuildPart(TDS_Token.DecodeCachedString(typeof(MirorelItemReader), 2, 1094184873), source);
				SqlFormulaColumn second = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533350, '\u0018', 1), source);
				SqlFormulaColumn third = BuildPart(StringResolver.DecodeString(9L, null, 994177072, 7), source);
				return Combine(Combine(first, second, DefaultMultiplier), third, DefaultMultiplier,
					formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(3L, null, 994180774, 3));
			}

			// Five parts: the inner three joins use DefaultMultiplier and the last join uses
			// AlternateMultiplier.
			if (SmpSessionTable.KeysEqual<string, string>(format, DaemonDataSourceFactory.ResolveName('\u000C', 1, 1485164531, typeof(AsyncLogger)), 'ͅ', '̫'))
			{
				SqlFormulaColumn zeroth = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533344, '\u0088', 8), source);
				SqlFormulaColumn first = BuildPart(TDS_Token.DecodeCachedString(typeof(RegistryValueReader2), 8, 1094184867), source);
				SqlFormulaColumn second = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533346, 'ë', 5), source);
				SqlFormulaColumn third = BuildPart(StringResolver.DecodeString(1L, null, 994177077, 2), source);
				SqlFormulaColumn fourth = BuildPart(ReturnValueCommand.DecodeTableEntry(1079432990, 20, 0, 8L), source);
				return Combine(Combine(Combine(Combine(zeroth, first, DefaultMultiplier), second, DefaultMultiplier), third, DefaultMultiplier), fourth, AlternateMultiplier,
					formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(7L, null, 994180769, 4));
			}

			// Four parts, all joined with DefaultMultiplier.
			if (SmpSessionTable.KeysEqual<string, string>(format, ResponseParser.DecodeStringFromTable(5, 851934421, '\u001D'), '4', 'Z'))
			{
				SqlFormulaColumn zeroth = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533344, 'µ', 8), source);
				SqlFormulaColumn first = BuildPart(TDS_Token.DecodeCachedString(typeof(KerberosClient), 7, 1094184876), source);
				SqlFormulaColumn second = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533349, 'Ã', 2), source);
				SqlFormulaColumn third = BuildPart(StringResolver.DecodeString(11L, null, 994177079, 0), source);
				return Combine(Combine(Combine(zeroth, first, DefaultMultiplier), second, DefaultMultiplier), third, DefaultMultiplier,
					formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(15L, null, 994180772, 1));
			}

			// Three parts, all joined with DefaultMultiplier, like the earlier three-part branch
			// but with different part names.
			if (SmpSessionTable.KeysEqual<string, string>(format, MelmeTro.Formatters.toitalic.Ⴃ(991494872, 'Î', 5), 'ě', 'ŵ'))
			{
				SqlFormulaColumn zeroth = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533344, '2', 8), source);
				SqlFormulaColumn first = BuildPart(TDS_Token.DecodeCachedString(typeof(StatementRouter), 3, 1094184872), source);
				SqlFormulaColumn second = BuildPart(MelmeTro.Formatters.toitalic.Ⴃ(991533346, '-', 5), source);
				return Combine(Combine(zeroth, first, DefaultMultiplier), second, DefaultMultiplier,
					formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(11L, null, 994180781, 8));
			}

			// A result of -1 means the separator is absent, so the whole format is taken as a
			// single part name.
			if (IndexEncoder.IndexOfSequence<string, string>(format, ResponseParser.DecodeStringAlternate(2, 333518611, 'Ò'), 933, 954) == -1)
			{
				// Single part: the alias goes straight onto the formula call, so the result is a
				// SqlFormulaColumn and no arithmetic is built.
				return BuildPart(formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(6L, null, 994180772, 1), format, source);
			}

			string[] parts = Utilities.SplitString(format, ResponseParser.DecodeStringAlternate(6, 333518615, '\u0019'));
			// Any piece count other than two throws, with the format as the first message
			// argument.
			if (parts.Length != 2)
			{
				throw Remote.Common.RemoteExceptions.Exception(null, ReturnValueCommand.DecodeTableEntry(1079431823, 29, 2, 13L),
					new object[] { format, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 7, 675244413), StringResolver.DecodeString(7L, null, 994180771, 6) });
			}

			// The first piece is the high part and is scaled; the second is added unscaled.
			SqlFormulaColumn high = BuildPart(parts[0], source);
			SqlFormulaColumn low = BuildPart(parts[1], source);
			// AlternateMultiplier is chosen only when the low piece equals one fixed part name;
			// any other low piece gets DefaultMultiplier.
			SqlValueExpression multiplier = SmpSessionTable.KeysEqual<string, string>(ReturnValueCommand.DecodeTableEntry(1079432984, 22, 6, 11L), parts[1], 'ʻ', '˕')
				? AlternateMultiplier
				: DefaultMultiplier;
			return Combine(high, low, multiplier,
				formula.HasAlias() ? formula.GetAlias() : StringResolver.DecodeString(3L, null, 994180774, 3));
		}

		/// <summary>
		/// Unnamed variant, used for parts that are nested inside arithmetic.
		/// </summary>
		private SqlFormulaColumn BuildPart(string partName, SqlExpression source)
		{
			return BuildPart(null, partName, source);
		}

		/// <summary>
		/// Builds the part call with two arguments in fixed order: the part's literal first, then
		/// the source. The first matching name wins, and an unknown name throws with that name as
		/// the first message argument.
		/// </summary>
		private SqlFormulaColumn BuildPart(string alias, string partName, SqlExpression source)
		{
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();

			if (SmpSessionTable.KeysEqual<string, string>(partName, ReturnValueCommand.DecodeTableEntry(1079432984, 8, 6, 14L), 'ȉ', 'ɧ'))
				parameters.Add(PartValue9);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, StringResolver.DecodeString(12L, null, 994177072, 7), '̱', '͟'))
				parameters.Add(PartValue1);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, MelmeTro.Formatters.toitalic.Ⴃ(991533346, 'õ', 5), 'Ͷ', '̘'))
				parameters.Add(PartValue2);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, TDS_Token.DecodeCachedString(typeof(execmodel.ExecModelOptions.PageValueSource), 1, 1094184874), 'w', '\u0019'))
				parameters.Add(PartValue3);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, MelmeTro.Formatters.toitalic.Ⴃ(991533359, '\u009E', 7), 'Ż', 'ĕ'))
				parameters.Add(PartValue4);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, ReturnValueCommand.DecodeTableEntry(1079468928, 30, 8, 4L), '9', 'W'))
				parameters.Add(PartValue5);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 4, 675282743), '̉', 'ͧ'))
				parameters.Add(PartValue6);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, ResponseParser.DecodeStringAlternate(7, 333531972, '\u001B'), 'Ώ', 'ϡ'))
				parameters.Add(PartValue7);
			else if (SmpSessionTable.KeysEqual<string, string>(partName, StringResolver.DecodeString(7L, null, 994180604, 4), 'Ț', 'ɴ'))
				parameters.Add(PartValue8);
			else
				throw Remote.Common.RemoteExceptions.Exception(null, ReturnValueCommand.DecodeTableEntry(1079431820, 6, 1, 7L),
					new object[] { partName, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675244411), StringResolver.DecodeString(4L, null, 994180774, 3) });

			// The source comes second, after the literal selected above.
			parameters.Add(source);

			// Unnamed parts use one constructor with a fixed function name.
			if (alias == null)
				return new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079468411, 21, 4, 4L), parameters);

			// Named parts use a different fixed function name together with the alias.
			return new SqlFormulaColumn(ReturnValueCommand.DecodeTableEntry(1079468407, 10, 8, 3L), alias, parameters);
		}

		/// <summary>
		/// Unnamed form; its result is a bare expression that can be nested inside another Combine.
		/// </summary>
		private SqlExpression Combine(SqlExpression high, SqlExpression low, SqlValueExpression multiplier)
		{
			return Combine(high, low, multiplier, null);
		}

		private SqlExpression Combine(SqlExpression high, SqlExpression low, SqlValueExpression multiplier, string alias)
		{
			// Multiplication comes first so that the tree reads (high * multiplier) + low. For
			// example, high 3, low 4 and a multiplier m give 3m + 4.
			SqlOperationExpression scaled = new SqlOperationExpression(SqlOperationType.MULTIPLY, high, multiplier);
			SqlOperationExpression sum = new SqlOperationExpression(SqlOperationType.PLUS, scaled, low);

			// The expression is only wrapped as a column when an alias is given, which keeps inner
			// steps usable as operands.
			if (alias == null)
				return sum;

			return new SqlOperationColumn(alias, sum);
		}

		/// <summary>
		/// Guard for MapColumn: the column must be a SqlFormulaColumn with a fixed name, compared
		/// ignoring case, and it must have exactly two parameters.
		/// </summary>
		public bool IsMappable(SqlColumn column)
		{
			// `as` yields null for other column types, which are rejected without throwing.
			SqlFormulaColumn formula = column as SqlFormulaColumn;
			if (formula == null)
				return false;

			if (!Utilities.EqualIgnoreCase(StringResolver.DecodeString(6L, null, 994180774, 3), formula.GetColumnName()))
				return false;

			// MapColumn reads parameters 0 and 1, so exactly two are required; more or fewer are
			// rejected.
			return 2 == formula.GetParameters().Size();
		}
	}
}

/*
 * Walks a parsed SQL query as a visitor and, from each condition node it is given, takes the
 * string on the right of an equality whose left side is a column with an expected name. The table,
 * statement and column visits do nothing, so all work happens in the condition visit. That visit
 * writes either criteriaValue or target.Value, and GetCriteriaValue and GetStoredValue return
 * them. target.Name is set by the constructors and decides which column names are accepted and
 * which field is written, so a caller constructs the visitor, passes it through the query, then
 * reads the getters. A static constructor registers a resource resolver, and a static helper can
 * set the View of a ListView.
 */
using System;
using System.Windows.Forms;

namespace DataAccess
{
	internal sealed class CriteriaVisitor : EvdeFen.Sql.ISqlQueryVisitor
	{
		/// <summary>
		/// Written only by the condition visit, from the right side of an accepted equality; null
		/// before any such write.
		/// </summary>
		private string criteriaValue;

		/// <summary>
		/// Holds the value passed to the constructor in target.Name. The condition visit compares it
		/// case-insensitively to choose which columns it accepts. target.Value receives the value returned by
		/// GetStoredValue.
		/// </summary>
		private nsoftware.IPWorks.EHTTP.RequestParts target = new nsoftware.IPWorks.EHTTP.RequestParts();

		/// <summary>
		/// Takes target.Name from ResponseParser.DecodeStringAlternate, so the condition visit
		/// follows the branch that this fixed name selects.
		/// </summary>
		public CriteriaVisitor()
		{
			this.target.Name = ResponseParser.DecodeStringAlternate(0, 333513042, '~');
		}

		/// <summary>
		/// Lets the caller choose target.Name, and with it the branch of column-name tests; the
		/// text is stored without any check.
		/// </summary>
		public CriteriaVisitor(string text)
		{
			this.target.Name = text;
		}

		/// <summary>
		/// These visits do nothing; only condition nodes change the stored values.
		/// </summary>
		public void Visit(EvdeFen.Sql.SqlTable sqlTable)
		{
		}

		public void Visit(EvdeFen.Sql.SqlStatement sqlStatement)
		{
		}

		public void Visit(EvdeFen.Sql.SqlColumn sqlColumn)
		{
		}

		/// <summary>
		/// Runs as a state machine: each case sets the next state, either from a constant or from
		/// static table entries, and only case 33 returns. Calling it for several conditions
		/// overwrites the fields each time, so the last accepted condition wins.
		/// </summary>
		public void Visit(EvdeFen.Sql.SqlConditionNode sqlConditionNode)
		{
			// Assigned in case 53; the other cases dereference it, so they rely on 53 having run
			// first.
			EvdeFen.Sql.SqlCriteria criteria = null;
			// Holds the result of the latest test; the branching cases read it to pick the next
			// state, and several reject branches set it true before moving on.
			bool flag = false;
			int state = 27;
			while (true)
			{
				switch (state)
				{
				case 0:
					// Like every criteriaValue assignment, this evaluates the right side again and
					// converts it with GetValueAsString, replacing any earlier value.
					this.criteriaValue = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(7, 333513045, 'á'));
					state = 33;
					break;
				case 1:
					state = criteria.GetRight().IsEvaluatable() ? nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[323] - 63695 : QueryExecutor2.delimiters[20] - 43548;
					break;
				case 2:
					// Cases 2, 66 and 67 compare target.Name with fixed names, and cases 6, 68 and
					// 32 then branch on flag, so target.Name decides which group of column-name
					// tests runs.
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(this.target.Name, ResponseParser.DecodeStringFromTable(7, 851934384, '\b'));
					state = 6;
					break;
				case 3:
					flag = true;
					state = 67;
					break;
				case 4:
					state = 2;
					break;
				case 5:
					flag = true;
					state = EvdeFen.Sql.SqlJoin.ႰႠ[47] + 8;
					break;
				case 6:
					state = flag ? nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[168] - 15104 : MelmeTro.Formatters.fullpath.Codes[39] - MelmeTro.Formatters.fullpath.Codes[24];
					break;
				case 7:
					flag = true;
					state = 4;
					break;
				case 8:
					// Each group tests the name from GetResolvedLeftName against a fixed name.
					// flag is the negated match, so a mismatch leads away from the assignment and
					// a match leads to it, here case 25.
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(DaemonDataSourceFactory.ResolveName('\u0018', 8, 1485164506, typeof(CodecBase)), criteria.GetResolvedLeftName());
					state = flag ? 73 : 25;
					break;
				case 9:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[8] - 58691 : RollingFileLogger.lookupTable[121] - 57913;
					break;
				case 10:
					state = 66;
					break;
				case 11:
					// A non-STRING value sends control to 54, which sets flag and moves on without
					// assigning anything.
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? RollingFileLogger.lookupTable[13] - 7055 : 54;
					break;
				case 12:
					this.criteriaValue = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(8, 333513050, '\u0083'));
					state = MelmeTro.core.ConnectionStringPrps.Codes[223] - 39498;
					break;
				case 13:
					// target.Value is written only after the left side is a plain column, the right side is
					// evaluatable with a STRING type, and the resolved column name matches.
					this.target.Value = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(5, 333513047, '¥'));
					state = SessionConnectorBase.CharTable[54] - 61746;
					break;
				case 14:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(1, 851933614, 'í'), criteria.GetResolvedLeftName());
					state = flag ? 34 : RollingFileLogger.lookupTable[157] - 2153;
					break;
				case 15:
					flag = true;
					state = 10;
					break;
				case 16:
					state = KeyComparer.OffsetTable[1] - 31807;
					break;
				case 17:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringAlternate(0, 333553124, 'L'), criteria.GetResolvedLeftName());
					state = flag ? EvdeFen.Sql.SqlJoin.ႰႠ[47] + 8 : 45;
					break;
				case 18:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? RollingFileLogger.lookupTable[294] - 1876 : KeyComparer.OffsetTable[106] - 56883;
					break;
				case 19:
					this.target.Value = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(5, 333513047, 'ð'));
					state = nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[124] - 32090;
					break;
				case 20:
					// Reached from 50 when the left side is a SqlGeneralColumn. The evaluatable
					// path goes to 11, so Evaluate is called only after IsEvaluatable has held.
					state = criteria.GetRight().IsEvaluatable() ? 11 : MelmeTro.core.ConnectionStringPrps.Codes[196] - 64913;
					break;
				case 21:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[71] - 23144 : SessionConnectorBase.CharTable[179] - 21801;
					break;
				case 22:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? 57 : 59;
					break;
				case 23:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? PatternMatcher.LookupTable[523] - 8084 : MelmeTro.Formatters.fullpath.Codes[148] - 73;
					break;
				case 24:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? RollingFileLogger.lookupTable[213] - 39699 : 60;
					break;
				case 25:
					this.criteriaValue = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(0, 333513042, 'ü'));
					state = CharTable.Chars[198] - 27885;
					break;
				case 26:
					state = KeyComparer.OffsetTable[38] - 50470;
					break;
				case 28:
					state = criteria.GetRight().IsEvaluatable() ? 30 : nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[354] - 2692;
					break;
				case 29:
					state = criteria.GetRight().IsEvaluatable() ? MelmeTro.core.ConnectionStringPrps.Codes[68] - 37390 : EvdeFen.Sql.SqlJoin.ႰႠ[68];
					break;
				case 30:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? 69 : Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.Buffer[39] - 221;
					break;
				case 31:
					state = flag ? RollingFileLogger.lookupTable[209] - 55310 : Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.Buffer[147] + Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.Buffer[33];
					break;
				case 32:
					state = flag ? 51 : nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[350] - 43925;
					break;
				case 33:
					// The one exit of the condition visit. A rejected node, such as one with a
					// non-EQUAL operator that arrives through 49, ends here without changing
					// either field.
					return;
				case 34:
					state = 51;
					break;
				case 35:
				case 48:
					state = criteria.GetRight().IsEvaluatable() ? ComparisonFormula.charTable[21] - 730 : MelmeTro.core.ConnectionStringPrps.Codes[274] - 27035;
					break;
				case 36:
					state = criteria.GetRight().IsEvaluatable() ? Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.Buffer[210] * 6 : nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[309] - 44674;
					break;
				case 37:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? 17 : 5;
					break;
				case 38:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? 8 : 70;
					break;
				case 39:
					flag = true;
					state = 41;
					break;
				case 40:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(0, 851934301, '\u000C'), criteria.GetResolvedLeftName());
					state = flag ? 41 : PatternMatcher.LookupTable[196] - 50670;
					break;
				case 41:
					state = 33;
					break;
				case 42:
					state = criteria.GetRight().IsEvaluatable() ? 38 : MelmeTro.core.ConnectionStringPrps.Codes[277] - 2311;
					break;
				case 43:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(6, 851964034, 'P'), criteria.GetResolvedLeftName());
					state = flag ? 67 : 12;
					break;
				case 44:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0084', 278969647), criteria.GetResolvedLeftName());
					state = flag ? nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[56] - 4680 : ComparisonFormula.charTable[14] - 62545;
					break;
				case 45:
					this.criteriaValue = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(2, 333513040, '»'));
					state = KeyComparer.OffsetTable[38] - 50470;
					break;
				case 46:
					state = 68;
					break;
				case 47:
					this.criteriaValue = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(7, 333513045, 'l'));
					state = MelmeTro.Formatters.fullpath.Codes[124];
					break;
				case 49:
					state = 33;
					break;
				case 50:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? 20 : QueryExecutor2.delimiters[20] - 43509;
					break;
				case 51:
					// Column names and target.Name are compared with EqualIgnoreCase, so a difference only
					// in letter case still counts as a match.
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(this.target.Name, ReturnValueCommand.DecodeTableEntry(1079432825, 19, 2, 3L));
					state = ConditionCollector.Lookup[271] - 45309;
					break;
				case 52:
					this.target.Value = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(8, 333513050, '\u000B'));
					state = EvdeFen.Sql.SqlJoin.ႰႠ[80];
					break;
				case 53:
					// A direct cast, so a node that is not an SqlCriteria would throw
					// InvalidCastException here; the default branch tests the type before this.
					criteria = (EvdeFen.Sql.SqlCriteria)sqlConditionNode;
					// Only an EQUAL comparison continues to 50. Any other operator goes through 49
					// to the return, so a condition such as greater-than leaves both values
					// untouched.
					flag = (criteria.GetOperator() == EvdeFen.Sql.ComparisonType.EQUAL);
					state = flag ? 50 : 49;
					break;
				case 54:
					flag = true;
					state = nsoftware.IPWorksSSH.DefaultESShellEvents.CharBuffer[56] - 4680;
					break;
				case 55:
					state = criteria.GetRight().IsEvaluatable() ? Community.CsharpSqlite.SQLiteClient.SqliteDataAdapter.Buffer[98] : 60;
					break;
				case 56:
					this.criteriaValue = criteria.GetRight().Evaluate().GetValueAsString(ResponseParser.DecodeStringAlternate(4, 333513046, 'J'));
					state = 33;
					break;
				case 57:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 2, 675244467), criteria.GetResolvedLeftName());
					// A match (flag false) goes to 52, which writes target.Value; a mismatch goes
					// to 71, which tests the left side again.
					state = flag ? 71 : 52;
					break;
				case 58:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? PatternMatcher.LookupTable[503] - 65236 : 5;
					break;
				case 59:
					flag = true;
					state = 71;
					break;
				case 60:
					flag = true;
					state = 34;
					break;
				case 61:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(8, 851933670, '{'), criteria.GetResolvedLeftName());
					state = flag ? 10 : MelmeTro.core.ConnectionStringPrps.Codes[3] - 31322;
					break;
				case 62:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? SessionConnectorBase.CharTable[98] - 38606 : 3;
					break;
				case 63:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? 48 : 3;
					break;
				case 64:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? 28 : 7;
					break;
				case 65:
					state = criteria.GetRight().IsEvaluatable() ? 37 : MelmeTro.core.ADOValuesModifier.Numbers[5] - 3781;
					break;
				case 66:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(this.target.Name, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexAlloc), 8, 1094136350));
					state = 68;
					break;
				case 67:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(this.target.Name, MelmeTro.core.ConnectionOption.DecodeString(12, 1116065642, 6));
					state = 32;
					break;
				case 68:
					state = flag ? MelmeTro.core.ADOValuesModifier.Numbers[145] - 45960 : 23;
					break;
				case 69:
					flag = !MelmeTro.core.Utilities.EqualIgnoreCase(ResponseParser.DecodeStringFromTable(1, 851933695, 'ï'), criteria.GetResolvedLeftName());
					state = flag ? 4 : QueryExecutor2.delimiters[145] - 58460;
					break;
				case 70:
					flag = true;
					state = 73;
					break;
				case 71:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? PatternMatcher.LookupTable[438] - 13239 : 60;
					break;
				case 72:
					state = (criteria.GetRight().Evaluate().GetValueType() == EvdeFen.Sql.SqlValueType.STRING) ? 40 : QueryExecutor2.delimiters[95] - 45595;
					break;
				case 73:
					state = (criteria.GetLeft() is EvdeFen.Sql.SqlGeneralColumn) ? 29 : RollingFileLogger.lookupTable[332] - 29923;
					break;
				default:
					// The starting state 27 has no case of its own, so this branch runs first and
					// checks the node type before anything is cast.
					flag = sqlConditionNode is EvdeFen.Sql.SqlCriteria;
					state = flag ? SessionConnectorBase.CharTable[123] - 40987 : 16;
					break;
				}
			}
		}

		/// <summary>
		/// Returns null until a condition visit assigns criteriaValue; after that, the most recent
		/// assignment.
		/// </summary>
		public string GetCriteriaValue()
		{
			return this.criteriaValue;
		}

		/// <summary>
		/// Returns whatever target.Value holds. It may be the value set in the constructor path or the last
		/// accepted condition value.
		/// </summary>
		public string GetStoredValue()
		{
			return this.target.Value;
		}

		/// <summary>
		/// Runs once, before the first instance is created or a static member is used, so
		/// RegisterResourceResolver has been called before any constructor body runs.
		/// </summary>
		static CriteriaVisitor()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Assigns value to item.View only in case 7. The other states just update counter and
		/// product, which feed the branch tests and are never returned; left and value2 are used
		/// only in those tests.
		/// </summary>
		internal static void SetListViewMode<T0>(T0 item, View value, char left, char value2) where T0 : ListView
		{
			int counter = 0;
			int product = 0;
			// State 8 has no case, so the default branch runs first and resets counter to 0.
			int state = 8;
			while (true)
			{
				switch (state)
				{
				case 0:
				case 1:
					// counter counts passes through cases 0, 1 and 7 and is compared in case 5.
					counter++;
					product = value2 * value2;
					product = value2 + product;
					state = ConditionCollector.Lookup[179] - 59973;
					break;
				case 2:
					// product is value2*value2+value2, which is n(n+1), a product of two
					// consecutive integers and so even. Int wraparound keeps the parity, so this
					// test always picks 9 and returns. For value2 'A' (65): 4225 + 65 = 4290,
					// which is even.
					state = (product % 2 != 0) ? RollingFileLogger.lookupTable[122] - 61101 : 9;
					break;
				case 3:
					state = 0;
					break;
				case 4:
					product = value2 * value2;
					product = value2 + product;
					state = ConditionCollector.Lookup[179] - 59973;
					break;
				case 5:
					// Because - binds tighter than ^, this tests (value2 ^ left) - 59 == counter.
					// Example: value2 'A' (65) and left 'z' (122) give 65 ^ 122 = 59, so the test
					// holds only while counter is 0.
					state = (((value2 ^ left) - 59 ^ counter) == 0) ? ConditionCollector.Lookup[183] - 44164 : 3;
					break;
				case 6:
					state = ConditionCollector.Lookup[179] - 59973;
					break;
				case 7:
					// The only place the ListView changes; a null item makes this property set
					// throw NullReferenceException.
					item.View = value;
					counter++;
					product = value2 * value2;
					product = value2 + product;
					state = ConditionCollector.Lookup[179] - 59973;
					break;
				case 9:
					return;
				default:
					counter = 0;
					state = SessionConnectorBase.CharTable[221] - 46822;
					break;
				}
			}
		}
	}
}

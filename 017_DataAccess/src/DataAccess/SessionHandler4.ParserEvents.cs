/*
 * Handlers for parser events that each pass their text arguments, together with strings resolved
 * at run time, to a combining helper and write the result to state.BackupCache through
 * WriteString. All four write to that one buffer, so output follows the order in which the events
 * are fired.
 */
namespace DataAccess
{
	internal sealed partial class SessionHandler4 : SocketTransfer
	{
		public void FirePI(string a)
		{
			// The argument goes between a resolved leading and trailing string.
			WriteString(state.BackupCache, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.GetString2(6, 851951242, '?'), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(CipherTables), 3, 1094168024), 'ϛ', 945));
		}

		public void FireComment(string a)
		{
			WriteString(state.BackupCache, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.GetString2(1, 851907988, '\u009A'), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ThreadPoolJobExecutor), 2, 1094124566), 'ʧ', 717));
		}

		public void FireSpecialSection(string a, string b)
		{
			TextBuffer buffer = state.BackupCache;
			// Five pieces in fixed order: a resolved string, a, another, b, then a closing one.
			string[] parts = new string[5];
			parts[0] = ResponseParser.GetString2(5, 851908013, 'Ó');
			parts[1] = a;
			parts[2] = StringResolver.CreateValue(7L, null, 994165369, 2);
			parts[3] = b;
			parts[4] = StringResolver.CreateValue(8L, null, 994090672, 5);
			WriteString(buffer, nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 650, 681));
		}

		public void FireMeta(string a)
		{
			WriteString(state.BackupCache, ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('3', 5, 1485113483, typeof(KillStatement)), a, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CreateSchemaBase), 4, 1094168031), 'ǋ', 417));
		}
	}
}

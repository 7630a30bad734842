/*
 * Turns text into a non-negative long, throwing ProtocolException when that fails, and reads a
 * server response into ResponseText and ErrorText. RunStatement treats a parse error and a
 * negative result the same way. Initialize only fills the two texts when the normalized response
 * matches one of two expected values.
 */
using System;

namespace DataAccess
{
	internal sealed partial class CommandExecutor2 : TransferChannel
	{
		private long RunStatement(string text, int radix)
		{
			try
			{
				// A radix of 10 uses one parser and any other radix uses the other. A parse
				// exception is swallowed and ends at the throw below, just like a negative value.
				long num = ((radix == 10) ? LongParseTask.ParseLong<string>(text, 432, 414) : Converter2.ParseLong<string>(text, radix, 639, 'Ȋ'));
				if (num >= 0L)
				{
					return num;
				}
			}
			catch (Exception)
			{
			}
			// The thrown message includes the rejected text.
			ICloneable message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851932100, '\u0080'), text, DaemonDataSourceFactory.ResolveName('û', 8, 1485174804, typeof(ValueKind)), '\u0019', 115);
			throw new ProtocolException(151, (string)message);
		}

		private void Initialize(string response)
		{
			if (execmodel.ExistsExecutor.GetLength<string>(response, 'O', '{') == 0)
			{
				return;
			}
			// This is set before the comparison, so any response with a nonzero length marks the
			// channel connected, even if it is ignored afterwards.
			this.isConnected = true;
			object obj = StringConverter2.Normalize<string>(response, 'ǅ', 'ǟ');
			if (!StringMatcher3.AreEqual<string, string>(obj as string, MelmeTro.core.ConnectionOption.DecodeString(13, 1116017389, 5), 'ɲ', 'Ȓ') && !StringMatcher3.AreEqual<string, string>(obj as string, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlXsertStatement), 3, 1094166776), 'ń', 'Ĥ'))
			{
				return;
			}
			// The first element becomes ResponseText. A second element, if there is one, becomes
			// ErrorText; otherwise a fixed decoded default is used.
			StringEnumeration elements = new StringEnumeration(response);
			this.ResponseText = elements.ReadNextElement();
			if (elements.HasPendingElement())
			{
				base.ErrorText = elements.ReadNextElement();
			}
			else
			{
				base.ErrorText = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ã');
			}
		}
	}
}

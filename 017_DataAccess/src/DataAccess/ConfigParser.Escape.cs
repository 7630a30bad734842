using System.Text;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal sealed partial class ConfigParser
	{
		/// <summary>
		/// Escapes text for XML: the five markup characters become entities, characters above 127
		/// become character references except surrogate pairs, which are kept. Null gives null.
		/// </summary>
		internal static string EscapeText(string text)
		{
			if (text == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c > 127)
				{
					if (c >= 0x100 && i < text.Length - 1 && SessionHandler3.IsSurrogateSequence(c, text[i + 1], 932, 'ί'))
					{
						sb.Append(c);
						sb.Append(text[i + 1]);
						i++;
						continue;
					}
					sb.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458714, 7, 2, 13L), (int)c, ReturnValueCommand.DecodeTableEntry(1079453872, 15, 1, 4L), 439, 416));
					continue;
				}
				switch (c)
				{
					case '"':
						sb.Append(ResponseParser.DecodeStringAlternate(5, 333519777, '_')); break;
					case '&':
						sb.Append(DaemonDataSourceFactory.ResolveName('Ñ', 0, 1485130349, typeof(HandlerKeys))); break;
					case '\'':
						sb.Append(toitalic.Ⴃ(991553616, 'e', 2)); break;
					case '<':
						sb.Append(ReturnValueCommand.DecodeTableEntry(1079458706, 30, 2, 5L)); break;
					case '>':
						sb.Append(ECertMgr.Ⴍ(12, 2, 675263373)); break;
					default:
						sb.Append(c); break;
				}
			}
			return sb.ToString();
		}
	}
}

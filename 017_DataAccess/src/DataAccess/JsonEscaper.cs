using EvdeFen.Sql;
using execmodel;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess {
	/// <summary>
	/// Escapes text for use inside JSON string values.
	/// </summary>
	internal sealed class JsonEscaper
	{
		static JsonEscaper()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Escapes a string for use inside a JSON string value.
		///
		/// @param object
		///            the text to escape
		/// @return the escaped string, or null if the text is null
		/// </summary>

		public static string EscapeJson(string @object)
		{
			 string instanceId;
			 ByteBuffer instanceTbyte;
			// Null text gives null rather than an empty string, so callers can tell a missing
			// value from an empty one.
			if (@object == null)
			{
				return ((null));
			}

			// The buffer starts sized to the input length; escapes only make the output longer, so
			// it may still grow.
			instanceTbyte = new ByteBuffer(ExistsExecutor.GetLength<string>(@object, 'l', 'X'));
			AppendEscaped(@object, instanceTbyte);

			instanceId = ObjectHelper.GetValueOr<object>(instanceTbyte, 760, 'ˏ') as string;

			return instanceId;
		}

		/// <summary>
		/// Appends the JSON-escaped form of a string to a buffer.
		///
		/// @param string
		///            s the text to escape
		/// @param charBuffer
		///            the buffer that receives the escaped text
		/// </summary>

		public static void AppendEscaped(string s, ByteBuffer charBuffer)
		{
			 int index;
			 char lastChar2;

			// A null buffer or null text appends nothing and does not throw, so EscapeJson handles
			// its own null case before calling here.
			if ((null == charBuffer || null == s))
			{
				return;
			}

			index = 0;
			// The length is re-read on every pass, so the loop covers each character exactly once,
			// in order.
			while (index < ExistsExecutor.GetLength<string>(s, 'ï', 'Û'))
			{
				lastChar2 = SqlMergeUpdateSpec.GetCharAt<string>(s, index, 'ʙ', 759);
				if (lastChar2 == '"')
				{
					charBuffer.Append(ResponseParser.DecodeStringFromTable(3, 851947654, '»'));
				}
				else if (lastChar2 == '\n')
				{
					charBuffer.Append(ECertMgr.DecodeString(3, 3, 675263413));
				}
				else if (lastChar2 == '\r')
				{
					charBuffer.Append(ReturnValueCommand.DecodeTableEntry(1079458715, 29, 6, 4L));
				}
				else if (lastChar2 == '\t')
				{
					charBuffer.Append(MIMEPart.DecodeString(null, 7, '\u0016', 278968250));
				}
				else if (lastChar2 == '\b')
				{
					charBuffer.Append(DaemonDataSourceFactory.ResolveName('\u0004', 0, 1485130342, typeof(LookupTables.FixedBlock11)));
				}
				else if (lastChar2 == '\f')
				{
					charBuffer.Append(ResponseParser.DecodeStringFromTable(5, 851953811, '©'));
				}
				else if (lastChar2 == '\\')
				{
					charBuffer.Append(MIMEPart.DecodeString(null, 1, 'ø', 278968263));
				}
				else if (lastChar2 == '/')
				{
					charBuffer.Append(ResponseParser.DecodeStringAlternate(7, 333518714, ':'));
				}
				else
				{
					// Characters with no escape rule, including other control characters, are
					// copied through unchanged.
					charBuffer.Append(lastChar2);
				}
				index++;
			}
		}
	}
}

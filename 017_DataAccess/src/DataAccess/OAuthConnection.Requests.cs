/*
 * Launches an external command and, when an authorizer is active, pumps events until it finishes
 * or a deadline passes; it also posts form-style bodies built from accessToken, clientId, Prefix
 * and paired column values and names to outputPath, signs text with a key, and writes name/value
 * entries with escaped strings into a TextBuffer. The two posting methods set the user and
 * password only for the length of one PostData call. BuildCommand's IsDistinct flag stays set
 * after a call, so later calls rebuild Suffix.
 */
using System;
using EvdeFen.Sql;
using execmodel;
using nsoftware.IPWorks;
using Remote.Common;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class OAuthConnection : ChunkedStreamWriter
	{
		/// <summary>
		/// Returns at once when settings.Alias is non-empty. Otherwise it fills databaseName from
		/// fixed parts, filterText and the authorizer's local port, and launches the command. When
		/// the authorizer is active, it then blocks.
		/// </summary>
		private void BuildCommand()
		{
			if (!IsEmptyValue(settings.Alias))
			{
				return;
			}
			if (IsEmptyValue(databaseName))
			{
				// SaveState runs only when the authorizer is not active, and only on the path that
				// composes databaseName.
				if (!authorizer.GetActive())
				{
					SaveState();
				}
				databaseName = ArrayJoiner.JoinValues(new object[]
				{
					settings.IsHidden ? ResponseParser.DecodeStringFromTable(5, 851944233, ')') : ConnectionOption.DecodeString(3, 1116032128, 5),
					MIMEPart.DecodeString(null, 5, 'ì', 278958142),
					filterText,
					ResponseParser.DecodeStringFromTable(0, 851956694, 'a'),
					authorizer.GetLocalPort()
				}, 'ϝ', 'η');
			}
			// IsDistinct is set just below, so Suffix is rebuilt only on calls after the first.
			if (settings.IsDistinct)
			{
				settings.Suffix = BuildConnectionString();
			}
			settings.IsDistinct = true;
			string[] command = new string[]
			{
				ResolveComparatorName()
			};
			// For connectionState 3, RelayLaunchBrowser is skipped and the command becomes a fixed
			// string. Otherwise RelayLaunchBrowser may rewrite both one-element arrays, and the
			// url element is copied back into Suffix.
			if (connectionState != 3)
			{
				string[] url = new string[]
				{
					settings.Suffix
				};
				RelayLaunchBrowser(url, command);
				settings.Suffix = url[0];
			}
			else
			{
				command[0] = ResponseParser.DecodeStringAlternate(8, 333513050, ';');
			}
			// An empty command skips the launch, but the wait below still runs.
			if (!IsEmptyValue(command[0]))
			{
				LaunchProcess(command[0], settings.Suffix);
			}
			if (!authorizer.GetActive())
			{
				return;
			}
			authorizer.SetReady(true);
			// A positive reconnectAttempts sets a deadline; for example, 3 attempts with a
			// PollInterval of 500 put it 1500 ms after now. Zero or a negative value means the
			// loop has no time limit.
			if (reconnectAttempts > 0)
			{
				deadlineTicks = TimeHelper.GetUnixTimeMilliseconds() + reconnectAttempts * PollInterval;
			}
			while (reconnectAttempts <= 0 || TimeHelper.GetUnixTimeMilliseconds() <= deadlineTicks)
			{
				// The normal exit comes once GetStatusDetail turns false or IsOptional is set;
				// FlushStore runs then only if isInitialized is false.
				if (!authorizer.GetStatusDetail() || settings.IsOptional)
				{
					if (!isInitialized)
					{
						FlushStore();
					}
					return;
				}
				DoEvents();
				authorizer.DoEvents();
				// If event processing set IsOptional, ready is cleared here and the next check
				// leaves the loop.
				if (settings.IsOptional)
				{
					authorizer.SetReady(false);
				}
			}
			// Reached only after the deadline passes: ready is cleared and the store flushed
			// before error 201 is raised.
			authorizer.SetReady(false);
			FlushStore();
			throw new AppException(201, TDS_Token.DecodeCachedString(typeof(SymmetricCipher3), 8, 1094166354));
		}

		/// <summary>
		/// Builds a body from fixed text, the encoded accessToken and clientId, an optional Prefix
		/// and one value/name pair per entry of columnValues, then posts it to outputPath.
		/// </summary>
		private void ExecuteWithCleanup()
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.AppendText(StringResolver.DecodeString(9L, null, 994087881, 0));
			buffer.AppendText(ECertMgr.DecodeString(4, 7, 675237471));
			buffer.AppendEncoded(accessToken);
			buffer.AppendText(ReturnValueCommand.DecodeTableEntry(1079324895, 1, 8, 8L));
			buffer.AppendEncoded(clientId);
			if (ExistsExecutor.GetLength<string>(settings.Prefix, 'Ǩ', 'ǜ') > 0)
			{
				buffer.AppendText(ConnectionOption.DecodeString(14, 1116065883, 3));
				buffer.AppendEncoded(settings.Prefix);
			}
			// columnNames is read with the same index, so it needs at least as many entries as
			// columnValues.
			for (int i = 0; i < columnValues.ReadSize(); i++)
			{
				buffer.AppendText(TDS_Token.DecodeCachedString(typeof(ICoreWriter), 6, 1094166769));
				buffer.AppendText(columnValues.FormatValue(i));
				buffer.AppendText(ResponseParser.DecodeStringAlternate(6, 333513749, '\\'));
				buffer.AppendEncoded(columnNames.FormatValue(i));
			}
			// The token and client id act as credentials only for this post; the finally block
			// resets them to fixed values even when PostData throws.
			try
			{
				SetUser(accessToken);
				SetPassword(clientId);
				PostData(outputPath, buffer.GetBytes(), true);
			}
			finally
			{
				SetUser(ResponseParser.DecodeStringAlternate(2, 333513040, '\u009D'));
				SetPassword(ResponseParser.DecodeStringAlternate(2, 333513040, '\u007F'));
			}
		}

		/// <summary>
		/// Builds the same body shape as ExecuteWithCleanup but without the token and client id
		/// fields; those two still serve as user and password for the post.
		/// </summary>
		private void WriteRowValues()
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			buffer.AppendText(DaemonDataSourceFactory.ResolveName('Ê', 2, 1485155643, typeof(CommandBehaviors)));
			if (ExistsExecutor.GetLength<string>(settings.Prefix, '˄', '˰') > 0)
			{
				buffer.AppendText(ConnectionOption.DecodeString(4, 1116065880, 0));
				buffer.AppendEncoded(settings.Prefix);
			}
			for (int i = 0; i < columnValues.ReadSize(); i++)
			{
				buffer.AppendText(TDS_Token.DecodeCachedString(typeof(ResourceWrapper), 2, 1094166773));
				buffer.AppendText(columnValues.FormatValue(i));
				buffer.AppendText(ResponseParser.DecodeStringAlternate(1, 333513746, '\u009D'));
				buffer.AppendEncoded(columnNames.FormatValue(i));
			}
			try
			{
				SetUser(accessToken);
				SetPassword(clientId);
				PostData(outputPath, buffer.GetBytes(), true);
			}
			finally
			{
				SetUser(ResponseParser.DecodeStringAlternate(8, 333513050, 'ï'));
				SetPassword(ResponseParser.DecodeStringAlternate(3, 333513041, '/'));
			}
		}

		/// <summary>
		/// Signs the raw bytes of text with a key built from the four key arguments; keyFormat also
		/// picks the fixed string passed to the signer. Any failure becomes AppException 815 with
		/// the inner message appended, and a result that is not a byte array comes back as null.
		/// </summary>
		private static byte[] ReadBinaryResult(string text, int keyFormat, string keyText, string keyPassword, string keyName)
		{
			object signature = null;
			try
			{
				ConnectionDescriptor descriptor = new ConnectionDescriptor(keyFormat, keyText, keyPassword, keyName);
				signature = CryptoHelpers.SignDataWithKey(KeyExporter.CreateKeyObject(descriptor), StringDecoder.EncodeToBytesRaw(text), ConnectionOption.DecodeString(keyFormat, 1116046146, 7));
			}
			catch (Exception ex)
			{
				throw new AppException(ex, 815, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(1, 851908964, 'ª'), AppException.GetMessage(ex), 294, 304));
			}
			return signature as byte[];
		}

		/// <summary>
		/// Writes nothing for null or for a string equal to a fixed marker. Strings get extra text
		/// before the escaped value, and other types get extra text after it, then a closing piece.
		/// </summary>
		private static void WriteTypedValue(string name, object value, TextBuffer output)
		{
			if (value == null || (value is string && CbcCipher.ObjectsEqual<object, object>(value, ResponseParser.DecodeStringAlternate(1, 333513043, '»'), 71, 109)))
			{
				return;
			}
			output.Append(StringResolver.DecodeString(9L, null, 994163254, 0)).Append(name).Append(StringResolver.DecodeString(2L, null, 994160944, 6));
			if (value is string)
			{
				output.Append(StringResolver.DecodeString(9L, null, 994163262, 8));
			}
			output.Append(EscapeString(value == null ? ResponseParser.DecodeStringAlternate(0, 333513042, 'ç') : ValueConverter.GetValueOr<object>(value, 378, 'ō')));
			if (!(value is string))
			{
				output.Append(StringResolver.DecodeString(14L, null, 994163251, 5));
			}
			output.Append(ECertMgr.DecodeString(4, 7, 675265677));
		}

		private static void WriteNullLiteral(TextBuffer output)
		{
			output.Append(ECertMgr.DecodeString(11, 2, 675264719));
		}

		/// <summary>
		/// Removes at most one trailing comma, so the last entry is not followed by a separator
		/// before the closing text.
		/// </summary>
		private static void CloseValueList(TextBuffer output)
		{
			if (output.GetLength() > 0 && output.PeekChar(output.GetLength() - 1) == ',')
			{
				output.Truncate(output.GetLength() - 1);
			}
			output.Append(ResponseParser.DecodeStringAlternate(7, 333518271, '£'));
		}

		private static string EscapeString(string text)
		{
			// Copies text one character at a time and swaps in a replacement for quote, newline,
			// carriage return, tab, backspace, form feed, slash and backslash. Every other
			// character is copied as is.
			string result = ResponseParser.DecodeStringAlternate(3, 333513041, 'Ì');
			for (int i = 0; i < text.Length; i++)
			{
				char ch = SqlMergeUpdateSpec.GetCharAt<string>(text, i, 'ɀ', 558);
				if (ch == '"')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ResponseParser.DecodeStringFromTable(6, 851947651, 'µ'), 153, 143);
				}
				else if (ch == '\n')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ECertMgr.DecodeString(2, 3, 675263413), 702, 680);
				}
				else if (ch == '\r')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ReturnValueCommand.DecodeTableEntry(1079458717, 11, 0, 2L), 705, 727);
				}
				else if (ch == '\t')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, MIMEPart.DecodeString(null, 5, 'ø', 278968248), 212, 194);
				}
				else if (ch == '\b')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, DaemonDataSourceFactory.ResolveName('á', 6, 1485130336, typeof(Statement<>)), 116, 98);
				}
				else if (ch == '\f')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ResponseParser.DecodeStringFromTable(5, 851953811, '²'), 954, 940);
				}
				else if (ch == '/')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, ResponseParser.DecodeStringAlternate(0, 333518717, 'á'), 893, 875);
				}
				else if (ch == '\\')
				{
					result = QueryPreparationStatement.ConcatenateValues<string, string>(result, MIMEPart.DecodeString(null, 1, 'ë', 278968263), 374, 352);
				}
				else
				{
					result = result + ch;
				}
			}
			return result;
		}
	}
}

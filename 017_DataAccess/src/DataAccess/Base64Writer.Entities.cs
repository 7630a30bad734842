/*
 * Converts text read from inputStream and writes the result to outputStream, with one conversion
 * per private method of this part of Base64Writer. WriteEscapedText turns references that start
 * with an ampersand back into characters. WriteEncodedText goes the other way, dropping control
 * characters and replacing markup-special and non-ASCII characters with escape text.
 * TranscodeStream and TranscodeStreamChunked re-encode raw bytes between two encodings: the first
 * converts the whole input at once, the second converts each read separately. Every reading loop
 * calls ReportProgress once per chunk read.
 */
using System;
using System.Globalization;
using System.Text;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess {

	internal sealed partial class Base64Writer : ConnectionBuffer {

		/// <summary>
		/// Buffers the whole input first, then scans it in two states: outside a reference,
		/// characters are copied to sb; after an ampersand, they collect in tmpsb until a
		/// semicolon.
		/// </summary>
		private void WriteEscapedText() {
			ByteBuffer2 ms = new ByteBuffer2();
			byte[] buffer = new byte[1000];
			int readBytes;
			// The loop ends only when Read returns -1.
			while((readBytes = inputStream.Read(buffer)) != -1){
				ReportProgress();
				ms.WriteRange(buffer, 0, readBytes);
			}

			string cmd = ByteConverter.DecodeFullText(ms.ToArray());
			ByteBuffer sb = new ByteBuffer();
			ByteBuffer tmpsb = new ByteBuffer();
			bool incmd = false;

			for(int i = 0; i < cmd.Length; i++){
				char ch = cmd[i];
				if(incmd){
					if(ch == ';'){
						string tcmd = tmpsb.ToString();
						// A name with this prefix is numeric. The rest, taken by GetSubstring, is
						// parsed as hexadecimal when it starts with x or X and as decimal
						// otherwise, and int.Parse throws on malformed or overflowing digits.
						if(tcmd.StartsWith(ReturnValueCommand.DecodeTableEntry(1079453610, 19, 8, 13L), StringComparison.Ordinal)){
							string num = Converter.GetSubstring(tcmd, 1);
							int code = num.StartsWith("x", StringComparison.OrdinalIgnoreCase)
								? int.Parse(num.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)
								: int.Parse(num, CultureInfo.InvariantCulture);
							sb.Append(DecodeCharacter(code));
						}else if(Converter.GetEqualsIgnoreCase(tcmd, StringResolver.DecodeString(11L, null, 994162526, 5))){
							sb.Append('<');
						}else if(Converter.GetEqualsIgnoreCase(tcmd, ResponseParser.DecodeStringAlternate(3, 333519581, '2'))){
							sb.Append('>');
						}else if(Converter.GetEqualsIgnoreCase(tcmd, ConnectionOption.DecodeString(4, 1116021926, 0))){
							sb.Append('\'');
						}else if(Converter.GetEqualsIgnoreCase(tcmd, MIMEPart.Ⴃ(null, 6, 'Ü', 278968282))){
							sb.Append('"');
						}else if(Converter.GetEqualsIgnoreCase(tcmd, ResponseParser.DecodeStringFromTable(0, 851953665, '\n'))){
							sb.Append('&');
						}else if(Converter.GetEqualsIgnoreCase(tcmd, ResponseParser.DecodeStringAlternate(0, 333519582, '\u009E'))){
							sb.Append('>');
						}
						// A name that matches none of the cases produces no output, and its
						// ampersand is never written back.
						incmd = false;
						tmpsb.SetLength(0);
					}else{
						tmpsb.Append(ch);
					}
				}else{
					if(ch == '&'){
						incmd = true;
					}else{
						sb.Append(ch);
					}
				}
			}
			// If the input ends inside an unterminated reference, the collected name text is kept
			// but its leading ampersand is lost, so "a&b" becomes "ab".
			if(tmpsb.Length > 0){
				sb.Append(tmpsb.ToString());
			}
			outputStream.Write(TextUtility.ႨႤ(sb.ToString()));
		}

		private void WriteEncodedText() {
			ByteBuffer2 ms = new ByteBuffer2();
			byte[] buffer = new byte[1000];
			int readBytes;
			while((readBytes = inputStream.Read(buffer)) != -1){
				ReportProgress();
				ms.WriteRange(buffer, 0, readBytes);
			}
			string cmd = TextUtility.ႨႨ(ms.ToArray());
			// A null result from the decoding call ends the method with nothing written.
			if(cmd == null) return;
			ByteBuffer sb = new ByteBuffer(cmd.Length);
			for(int i = 0; i < cmd.Length; i++){
				char c = cmd[i];
				// Only tab, CR and LF are copied through among control characters; others are removed.
				if(c <= 127){
					if(c < ' '){
						if(c == '\t' || c == '\n' || c == '\r'){
							sb.Append(c);
						}
						continue;
					}else{
						// The five markup-special characters are replaced by escape strings, and
						// all other printable ASCII is copied unchanged.
						switch(c){
							case '"':
								sb.Append(ResponseParser.DecodeStringAlternate(5, 333519777, '_'));continue;
							case '&':
								sb.Append(DaemonDataSourceFactory.ResolveName('Ñ', 0, 1485130349, typeof(HandlerKeys)));continue;
							case '\'':
								sb.Append(toitalic.Ⴃ(991553616, 'e', 2));continue;
							case '<':
								sb.Append(ReturnValueCommand.DecodeTableEntry(1079458706, 30, 2, 5L));continue;
							case '>':
								sb.Append(ECertMgr.Ⴍ(12, 2, 675263373));continue;
							default:
								sb.Append(c);continue;
						}
					}
				}else if(c >= 256 && i < cmd.Length - 1){
					char d = cmd[i + 1];
					if(SessionHandler3.IsSurrogateSequence(c, d, 932, 'ί')){
						sb.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458717, 22, 5, 9L), CombineCharCodes(c, d), ReturnValueCommand.DecodeTableEntry(1079453879, 15, 6, 14L), 641, 662));
						i++;
					}else{
						// A char that is not part of a pair is written as its own numeric code
						// between two fixed strings.
						sb.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458716, 10, 4, 14L), (int)c, ReturnValueCommand.DecodeTableEntry(1079453873, 3, 0, 7L), 903, 912));
					}
				}else{
					// Characters from 128 to 255, and a char of 256 or more in the last position,
					// are written as their numeric code between two fixed strings; for example, é
					// is written as 233.
					sb.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458714, 7, 2, 13L), (int)c, ReturnValueCommand.DecodeTableEntry(1079453872, 15, 1, 4L), 439, 416));
				}
			}
			outputStream.Write(ByteConverter.EncodeUtf8Bytes(sb.ToString()));
		}

		private static int CombineCharCodes(char a, char b){
			return JarProfileManager.ProfileData.ConvertToCodePoint(a, b, 248, 212);
		}

		private static string DecodeCharacter(int a){
			return TextDecodingFilter.ConvertFromCodePoint(a, '˘', 747) as string;
		}

		private void TranscodeStream(){
			byte[] b = new byte[2048];
			int bytes;
			// The whole input is collected before converting, so a multi-byte character is never
			// split across chunk boundaries.
			ByteBuffer2 ms = new ByteBuffer2();
			while((bytes = inputStream.Read(b, 0, b.Length)) > 0){
				ReportProgress();
				ms.WriteRange(b, 0, bytes);
			}
			byte[] all = ms.ToArray();
			// Empty input produces no output at all.
			if(all.Length > 0){
				byte[] converted = (byte[])ByteBuffer7.ConvertEncoding<Encoding, Encoding>(PacketCipher.GetEncoding(595, 549), ByteConverter.ႭႨ(), all, 0, all.Length, 550, 560);
				outputStream.Write(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// Converts and writes each read on its own and passes the two encodings in the opposite
		/// order from TranscodeStream. A Read result of zero or less ends the loop.
		/// </summary>
		private void TranscodeStreamChunked(){
			byte[] b = new byte[2048];
			int bytes;
			while((bytes = inputStream.Read(b, 0, b.Length)) > 0){
				ReportProgress();
				byte[] converted = (byte[])ByteBuffer7.ConvertEncoding<Encoding, Encoding>(ByteConverter.ႭႨ(), PacketCipher.GetEncoding(907, 1021), b, 0, bytes, 818, 804);
				outputStream.Write(converted, 0, converted.Length);
			}
		}
	}
}

/*
 * Helpers for reading a file's whole text and for reshaping path-like strings. ReadAllText takes
 * the connection from the context, opens the file through RoutingFileService, wraps the stream in
 * a reader from OpenTextReader and copies it chunk by chunk into a ByteBuffer. ResolveFlagValue
 * and ReadValue only choose the encoding name before calling it. ExtractSubstring builds on
 * NormalizeName2, and the remaining methods are small standalone conversions.
 */
using System;
using MelmeTro;

using ByteBuffer = MelmeTro.core.j2cs.ByteBuffer;
using CoreStream = MelmeTro.core.j2cs.CoreStream;
using System.IO;

namespace DataAccess
{
	internal sealed partial class ConfigParser
	{
		/// <summary>
		/// Reads data from the specified file and writes that data to a string.
		/// Preserves new lines and other whitespace.
		/// </summary>
		/// <param name="context">Context that is running this code.</param>
		/// <param name="input">Name of the file to read</param>
		/// <param name="encodingValue">Name of the encoding to read the file with</param>
		/// <returns></returns>
		public static string ReadAllText (MIRORELContext context, string input, String encodingValue)
		{
			// Stays null when no context is given, and the "as FeedContext" cast below also yields
			// null when the connection is not a FeedContext, so RoutingFileService may receive
			// null.
			object t_string = null;
			if (context != null)
			{
				t_string = (context as FeedContext2).GetConnection ();
			}

			ByteBuffer buf = new ByteBuffer ();
			System.IO.Stream natural_output = null;
			try
			{
				RoutingFileService natural_obj = new RoutingFileService (t_string as FeedContext);
				natural_output = ((MelmeTro.MIRORELFileService) natural_obj).Open (input, MelmeTro.Formatters.toitalic.Ⴃ (991548645, '¨', 4), false) as System.IO.Stream;

				System.IO.TextReader natural_input = OpenTextReader ((CoreStream) natural_output, encodingValue);
				// Each chunk is appended with its own count, so a short final read copies no stale
				// characters; for example, 300000 characters might arrive as 204800, then 95200,
				// then 0, which ends the loop.
				char[] cbuffer = new char[204800];
				int count;
				while ((count = natural_input.Read (cbuffer, 0, cbuffer.Length)) > 0)
					buf.Append (cbuffer, 0, count);
			}
			catch (IOException ex)
			{
				// Only IOException is wrapped, with the input name and the formatted exception in
				// the message; any other exception leaves unchanged, and the finally block still
				// runs.
				throw new MIRORELException (
					ResponseParser.DecodeStringAlternate (2, 333533572, '\u0012'),
					ResponseParser.DecodeStringFromTable (1, 851948413, 'e') + input +
					DaemonDataSourceFactory.ResolveName ('^', 8, 1485138416, typeof (MelmeTro.Formatters.current_timestamp)) +
					ProtocolException.FormatException (ex)
					);
			}
			finally
			{
				// Errors from Close are swallowed so they cannot replace the returned text or the
				// exception already being thrown.
				try
				{
					if (natural_output != null)
						natural_output.Close ();
				}
				catch (Exception) { }
			}

			return buf.ToString ();
		}

		/// <summary>
		/// A script file's text (015's MirorelHelpers.ReadFileContent): in the platform's encoding
		/// when scripts are platform encoded, else in UTF-8.
		/// </summary>
		internal static string ResolveFlagValue(MelmeTro.MIRORELContext context, string path, bool platformEncoded)
		{
			// A null encoding name leaves the choice to OpenTextReader; otherwise the name passed
			// is UTF-8's web name, "utf-8".
			return ReadAllText(context, path, platformEncoded ? null : System.Text.Encoding.UTF8.WebName);
		}

		public static string ReadValue (MIRORELContext context, String input)
		{
			// Always passes false, so this reads in UTF-8.
			return ResolveFlagValue (context, input, false);
		}

		public static TextReader OpenTextReader (CoreStream natural_output, String encodingValue)
		{
			// Only when IsMissingValue accepts the name is the encoding from
			// PacketCipher.GetEncoding used; otherwise the given name is resolved through
			// StreamAdapter.
			if (IsMissingValue (encodingValue))
				return new StreamReader (natural_output, PacketCipher.GetEncoding (97, 22));
			else
				return new StreamReader (natural_output, StreamAdapter.GetEncodingByName<string> (encodingValue, 484, 503));
		}

		public static string NormalizeName2 (string xpath)
		{
			object context = NullFactory.CreateNullValue ();
			// The option lookup replaces xpath only when the created object is an IProviderContext
			// and the match succeeds; otherwise xpath goes on to SelectPathPart as given.
			if ((context is IProviderContext) && StringMatcher3.Matches<string, string> (xpath, ResponseParser.DecodeStringFromTable (2, 851952782, 'a'), ',', 'L'))
				xpath = (context as IProviderContext).GetOption (xpath);
			xpath = VersionedData.SelectPathPart<string> (xpath, 'h', ' ');
			return xpath;
		}

		public static string CanonicalizeText (string xpath) { return StringConverter2.ToLowerOrFullPath<string> (xpath, 'ƒ', 'Ǝ'); }

		internal static int SafeIndexOf (string xpath)
		{
			int i = 0;
			// int.Parse throws on null, non-numeric or overflowing text and all of these are
			// caught, so such input returns 0, the same as the text "0".
			try { i = int.Parse (xpath); }
			catch (Exception) { }

			return i;
		}

		public static string ExtractSubstring (string xpath, string token)
		{
			string result = null;

			String s = NormalizeName2 (xpath);
			if (s != null)
			{
				// On a match the last four characters of s are dropped and the rest is combined
				// with token; a null from NormalizeName2 or a failed match returns null.
				if (StringMatcher3.Matches<string, string> (s, MelmeTro.core.ConnectionOption.DecodeString (4, 1116032859, 4), 'Ȑ', 'ɱ'))
				{
					result = ConditionNormalizer2.ConcatOrReplace<string, string, string> (
						MelmeTro.core.j2cs.Converter.GetSubstring (s, 0, s.Length - 4),
						TDS.Core.TDS_Token.DecodeCachedString (typeof (MelmeTro.Formatters.regexreplace), 5, 1094158635),
						token, 'Ƌ', 481) as string;
				}
			}
			return result;
		}

		public static string GetExceptionText (Exception ex)
		{
			String realType = MelmeTro.Formatters.fromfiletime.GetExceptionMessage<Exception> (ex, 894, 885) as String;
			return realType;
		}

		// Returns the value up to the first '?', or the whole value if there is none.
		public static string TrimAfterIndex (string file)
		{
			object object1;
			int index;

			// For example, "a.txt?x=1" finds '?' at index 5 and becomes "a.txt".
			if ((index = Sha256Variant.IndexOfChar<string> (file, '?', 404, 482)) != -1)
			{
				file = file.Substring (0, index);
			}

			object1 = file;

			return object1 as string;
		}

		/// <summary>
		/// The direct casts here and in DecodeBytes throw InvalidCastException on a result of
		/// another type, while the "as" casts in ToCharText and EncodeText give null instead.
		/// </summary>
		internal static String ConvertToText (String value)
		{
			return (String) ByteConverter.DecodeKeyedText (8, value);
		}

		internal static string DecodeBytes (byte[] value)
		{
			return (String) ByteConverter.ႠႣ (ByteConverter.ApplyKeyedBytes (8, value));
		}

		internal static string ToCharText (string value)
		{
			return ByteConverter.ScrambleTextWithKey (1, value) as string;
		}

		internal static byte[] EncodeText (string value)
		{
			return ByteConverter.TextToBytes (value) as byte[];
		}
	}
}

using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using StringUtil = App.Messaging.StringUtil;

namespace MelmeTro.core
{
	/// <summary>
	/// Value, text, file and hash helpers of the engine; most forward to App.Messaging.StringUtil.
	/// </summary>
	public partial class Utilities
	{
		public static readonly string SYS_LINESEPARATOR = Environment.NewLine;

		public static readonly CultureInfo INVARIANT_CULTURE = CultureInfo.InvariantCulture;

		private static JavaHashtable<string, string> aliases = new JavaHashtable<string, string>();

		private static bool aliasesLoaded;

		private static readonly object snowflakeLock = new object();

		private static long lastSnowflakeTime;

		private static int snowflakeSequence;

		// ---- values ----

		public static bool GetValueAsBool(object value, bool defaultValue)
		{
			return value == null ? defaultValue : StringUtil.ParseBool(value.ToString(), defaultValue);
		}

		public static bool GetValueAsBoolSilent(object value, bool defaultValue)
		{
			try
			{
				return GetValueAsBool(value, defaultValue);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static int GetValueAsInt(object value, int defaultValue)
		{
			return value == null ? defaultValue : StringUtil.ParseInt(value.ToString(), defaultValue);
		}

		public static long GetValueAsLong(object value, long defaultValue)
		{
			long result;
			return value != null && long.TryParse(value.ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static byte GetValueAsByte(object value, byte defaultValue)
		{
			byte result;
			return value != null && byte.TryParse(value.ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static double GetValueAsDouble(object value, double defaultValue)
		{
			return value == null ? defaultValue : StringUtil.ParseDouble(value.ToString(), defaultValue);
		}

		public static double GetValueAsDouble(object value, double defaultValue, CultureInfo culture)
		{
			return value == null ? defaultValue : StringUtil.ToDouble(value.ToString(), defaultValue, culture);
		}

		public static double GetValueAsDoubleInvariant(object value, double defaultValue)
		{
			return GetValueAsDouble(value, defaultValue, CultureInfo.InvariantCulture);
		}

		public static string GetValueAsString(object value, string defaultValue)
		{
			return value == null ? defaultValue : value.ToString();
		}

		public static int GetInt(string value)
		{
			return int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Whether the text is a number; without allowDecimal only whole numbers count.
		/// </summary>
		public static bool IsNumber(string value, bool allowDecimal)
		{
			if (IsNullOrEmpty(value))
			{
				return false;
			}
			if (allowDecimal)
			{
				double number;
				return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			}
			long whole;
			return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole);
		}

		public static string ToString(long value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetClassName(object value)
		{
			return value.GetType().Name;
		}

		// ---- text ----

		public static string FormatString(string format, string[] args)
		{
			return StringUtil.Format(format, args);
		}

		public static string[] SplitString(string text, bool trim, string separator)
		{
			return StringUtil.Split(text, trim, separator);
		}

		public static string[] SplitString(string text, bool trim, char separator)
		{
			return StringUtil.Split(text, trim, separator);
		}

		public static string[] SplitString(string text, string separator)
		{
			return StringUtil.Split(text, separator);
		}

		public static string[] SplitString(string text, char separator)
		{
			return StringUtil.Split(text, separator);
		}

		public static string[] SplitString(string text, bool trim, string separator, bool removeEmpty)
		{
			return StringUtil.Split(text, trim, separator, removeEmpty);
		}

		public static string[] SplitString(string text, bool trim, char separator, bool removeEmpty, bool quoted)
		{
			return StringUtil.Tokenize(text, trim, separator, removeEmpty, quoted);
		}

		public static string[] SplitString(string text, bool trim)
		{
			return SplitString(text, trim, ",");
		}

		public static string ReplaceString(string text, string oldValue, string newValue)
		{
			return StringUtil.Replace(text, oldValue, newValue);
		}

		public static string ReplaceWithPattern(string text, string pattern, string replacement)
		{
			return text == null ? null : Regex.Replace(text, pattern, replacement);
		}

		public static string Join(string separator, string[] values)
		{
			return StringUtil.Join(separator, values);
		}

		public static string Join(string separator, string[] values, bool skipNull)
		{
			return StringUtil.Join(separator, values, skipNull);
		}

		public static string[] Sort(string[] values)
		{
			return StringUtil.Sort(values);
		}

		public static bool StartsWith(string text, string prefix, bool ignoreCase)
		{
			return StringUtil.StartsWith(text, prefix, ignoreCase);
		}

		public static bool EndsWith(string text, string suffix, bool ignoreCase)
		{
			return StringUtil.EndsWith(text, suffix, ignoreCase);
		}

		public static bool Contains(string text, string part, bool ignoreCase)
		{
			return StringUtil.Contains(text, part, ignoreCase);
		}

		/// <summary>
		/// Whether the list holds the value, ignoring case; a null list holds nothing.
		/// </summary>
		public static bool Contains(string[] values, string value)
		{
			return IndexOfIgnoreCase(values, value) > -1;
		}

		public static int IndexOfIgnoreCase(string[] values, string value)
		{
			for (int index = 0; values != null && index < values.Length; index++)
			{
				if (EqualIgnoreCase(values[index], value))
				{
					return index;
				}
			}
			return -1;
		}

		public static bool StringEquals(SqlToken token, string text)
		{
			return token != null && EqualIgnoreCase(token.Value, text);
		}

		public static bool EqualsIgnoreCase__(string first, string second)
		{
			return EqualIgnoreCase(first, second);
		}

		public static int CompareToIgnoreCase__(string first, string second)
		{
			return string.Compare(first, second, StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsNullOrEmpty__(string value)
		{
			return IsNullOrEmpty(value);
		}

		public static string ToLower(string value)
		{
			return StringUtil.ToLower(value);
		}

		public static string ToLowerCaseInvariant(string value)
		{
			return value == null ? null : value.ToLowerInvariant();
		}

		public static string ToUpperCase(string value)
		{
			return StringUtil.ToUpperCase(value);
		}

		public static string ToUpperCaseInvariant(string value)
		{
			return value == null ? null : value.ToUpperInvariant();
		}

		public static string TrimEnd(string value)
		{
			return StringUtil.TrimEnd(value);
		}

		public static string GetTrimmedInput(string value)
		{
			return value == null ? null : value.Trim();
		}

		/// <summary>
		/// Whether the pattern names one object: it holds no unescaped SQL wildcard (% or _).
		/// </summary>
		public static bool DecodeWildcard(string pattern, object literal)
		{
			return !StringUtil.HasWildcards(pattern, literal as App.Messaging.TextBuilder);
		}

		/// <summary>
		/// The SQL LIKE pattern as a StringMatcher pattern (% to *, _ to ?).
		/// </summary>
		public static string Like2Regex(string pattern)
		{
			return StringUtil.LikeToWildcard(pattern);
		}

		/// <summary>
		/// The name made usable as an XML attribute name: characters other than letters, digits,
		/// '_', '-' and '.' become '_' (a colon is kept when keepColon is set); with
		/// prefixLeadingDigit a name that does not start with a letter or '_' gets a '_' in front.
		/// </summary>
		public static string GetValidAttrName(string name)
		{
			return GetValidAttrName(name, false, true);
		}

		public static string GetValidAttrName(string name, bool keepColon, bool prefixLeadingDigit)
		{
			if (IsNullOrEmpty(name))
			{
				return name;
			}
			StringBuilder result = new StringBuilder(name.Length + 1);
			foreach (char c in name)
			{
				bool valid = char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.' || (keepColon && c == ':');
				result.Append(valid ? c : '_');
			}
			if (prefixLeadingDigit && !(char.IsLetter(result[0]) || result[0] == '_'))
			{
				result.Insert(0, '_');
			}
			return result.ToString();
		}

		/// <summary>
		/// The last part of a dotted table name, without its quotes.
		/// </summary>
		public static string GetSimpleTableName(string name)
		{
			return StringUtil.ToSimpleName(name);
		}

		public static string XmlEncode(string text)
		{
			return StringUtil.XmlEncode(text);
		}

		public static string HtmlEncode(string text)
		{
			return WebUtility.HtmlEncode(text);
		}

		public static string UrlEncode(string text)
		{
			return StringUtil.UrlEncode(text);
		}

		/// <summary>
		/// The connection string with the values of the given keys masked.
		/// </summary>
		public static string MaskConnectionString(string connectionString, string[] keywords)
		{
			if (IsNullOrEmpty(connectionString))
			{
				return connectionString;
			}
			string[] pairs = connectionString.Split(';');
			for (int index = 0; index < pairs.Length; index++)
			{
				int equals = pairs[index].IndexOf('=');
				if (equals >= 0 && IndexOfIgnoreCase(keywords, pairs[index].Substring(0, equals).Trim()) >= 0)
				{
					pairs[index] = pairs[index].Substring(0, equals + 1) + "*****";
				}
			}
			return string.Join(";", pairs);
		}

		public static string GetStackTrace(Exception error)
		{
			return StringUtil.GetStackTrace(error);
		}

		/// <summary>
		/// Whether the error, or an error it wraps, is of the given type.
		/// </summary>
		public static bool ContainsException(Exception error, Type type)
		{
			for (Exception current = error; current != null; current = current.InnerException)
			{
				if (type.IsInstanceOfType(current))
				{
					return true;
				}
			}
			return false;
		}

		// ---- bytes ----

		public static byte[] GetBytes(string text)
		{
			return text == null ? null : Encoding.UTF8.GetBytes(text);
		}

		public static byte[] GetBytes(string text, string encoding)
		{
			return StringUtil.GetBytes(text, encoding);
		}

		public static byte[] Get8BitBytes(string text)
		{
			return text == null ? null : Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
		}

		public static string GetString(byte[] data)
		{
			return StringUtil.GetString(data);
		}

		public static string GetString(byte[] data, string encoding)
		{
			return StringUtil.GetString(data, encoding);
		}

		public static string GetPlatformString(string text)
		{
			return text;
		}

		public static string BASE64Encode(byte[] data)
		{
			return data == null ? null : Convert.ToBase64String(data);
		}

		public static string BASE64Encode(string text)
		{
			return text == null ? null : Convert.ToBase64String(GetBytes(text));
		}

		public static byte[] BASE64DecodeB(string text)
		{
			return text == null ? null : Convert.FromBase64String(text);
		}

		public static string BASE64Decode(string text)
		{
			return text == null ? null : GetString(Convert.FromBase64String(text));
		}

		public static string HexEncode(byte[] data, bool lowerCase)
		{
			return ToHexString(data, 2, lowerCase);
		}

		/// <summary>
		/// Each byte as hex digits, padded to the given width.
		/// </summary>
		public static string ToHexString(byte[] data, int width, bool lowerCase)
		{
			StringBuilder text = new StringBuilder();
			string format = (lowerCase ? "x" : "X") + width;
			foreach (byte b in data)
			{
				text.Append(b.ToString(format, CultureInfo.InvariantCulture));
			}
			return text.ToString();
		}

		/// <summary>
		/// The hash of the data with the named algorithm (md5, sha or sha1, sha256, sha384, sha512).
		/// </summary>
		public static byte[] GetHash(string algorithm, byte[] data)
		{
			HashAlgorithm hash;
			switch (ToLowerCaseInvariant(algorithm))
			{
				case "md5":
					hash = MD5.Create();
					break;
				case "sha256":
					hash = SHA256.Create();
					break;
				case "sha384":
					hash = SHA384.Create();
					break;
				case "sha512":
					hash = SHA512.Create();
					break;
				default:
					hash = SHA1.Create();
					break;
			}
			using (hash)
			{
				return hash.ComputeHash(data);
			}
		}

		public static byte[] MD5Hash(byte[] data)
		{
			return GetHash("md5", data);
		}

		/// <summary>
		/// A 64-bit id: milliseconds since 2010 in the high bits, then 10 bits of worker and 12
		/// of sequence; ids made in the same millisecond count the sequence up from seq.
		/// </summary>
		public static long Snowflake(int seq, int worker)
		{
			lock (snowflakeLock)
			{
				long time = (long)(DateTime.UtcNow - new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
				snowflakeSequence = time == lastSnowflakeTime ? snowflakeSequence + 1 : seq;
				lastSnowflakeTime = time;
				return (time << 22) | ((long)(worker & 0x3FF) << 12) | (long)(snowflakeSequence & 0xFFF);
			}
		}

		// ---- items ----

		/// <summary>
		/// Copies every attribute of the source onto the target; with keepExisting an attribute
		/// the target already holds is left as it is.
		/// </summary>
		public static void CopyItem(MIRORELItem source, MIRORELItem target, bool keepExisting)
		{
			foreach (string name in source.ListAttrs())
			{
				if (!keepExisting || target.GetAttr(name) == null)
				{
					target.SetAttr(name, source.GetAttr(name));
				}
			}
		}

		public static JavaEnumeration TKeys<K, V>(JavaHashtable<K, V> table)
		{
			return table.Keys();
		}

		// ---- dates ----

		public static DateTime ParseDate(string text)
		{
			return MIRORELDateTime.Parse(text).GetDateTime();
		}

		/// <summary>
		/// Formats with PHP-style letters: Y year, y two-digit year, m month, d day, H hour, i
		/// minute, s second; other characters are kept.
		/// </summary>
		public static string FormatDate(DateTime date, string format)
		{
			StringBuilder text = new StringBuilder();
			foreach (char c in format)
			{
				switch (c)
				{
					case 'Y': text.Append(date.ToString("yyyy", CultureInfo.InvariantCulture)); break;
					case 'y': text.Append(date.ToString("yy", CultureInfo.InvariantCulture)); break;
					case 'm': text.Append(date.ToString("MM", CultureInfo.InvariantCulture)); break;
					case 'd': text.Append(date.ToString("dd", CultureInfo.InvariantCulture)); break;
					case 'H': text.Append(date.ToString("HH", CultureInfo.InvariantCulture)); break;
					case 'i': text.Append(date.ToString("mm", CultureInfo.InvariantCulture)); break;
					case 's': text.Append(date.ToString("ss", CultureInfo.InvariantCulture)); break;
					default: text.Append(c); break;
				}
			}
			return text.ToString();
		}

		// ---- files ----

		public static string PathCombine(string directory, string path)
		{
			return StringUtil.CombinePath(directory, path);
		}

		public static bool IsPathRooted(string path)
		{
			return Path.IsPathRooted(path);
		}

		public static bool IsExists(string path)
		{
			return StringUtil.Exists(path);
		}

		public static bool IsDirectory(string path)
		{
			return StringUtil.IsDirectory(path);
		}

		public static string GetFullPath(string path)
		{
			return StringUtil.GetFullPath(path);
		}

		public static string GetParentPath(string path)
		{
			return StringUtil.GetParentDirectory(path);
		}

		public static string GetDirectory(string path)
		{
			return Path.GetDirectoryName(path);
		}

		public static string GetFilename(string path)
		{
			return Path.GetFileName(path);
		}

		public static string GetFileNameNoExt(string path)
		{
			return Path.GetFileNameWithoutExtension(path);
		}

		public static string[] ListFiles(string directory, string pattern)
		{
			return StringUtil.GetFiles(directory, pattern);
		}

		public static long GetFileLastModified(string path)
		{
			return StringUtil.GetLastModified(path);
		}

		public static void DeleteFile(string path)
		{
			StringUtil.DeleteFile(path);
		}

		public static string ReadFromFile(string path)
		{
			return StringUtil.ReadFile(path);
		}

		public static string ReadFromFile(string path, string encoding)
		{
			return StringUtil.ReadFile(path, encoding);
		}

		public static void WriteToFile(object text, string path)
		{
			StringUtil.WriteToFile(text == null ? null : text.ToString(), path);
		}

		/// <summary>
		/// Moves the log file aside under its name with the date and time added.
		/// </summary>
		public static void DivideLogFile(string path)
		{
			StringUtil.MoveFileAside(path);
		}

		/// <summary>
		/// Takes the lock of a file by creating its ".lock" file; gives the lock's id, or null when
		/// another holder has it.
		/// </summary>
		public static string GetLock(string owner, string path)
		{
			string id = owner ?? Guid.NewGuid().ToString();
			try
			{
				using (FileStream stream = new FileStream(path + ".lock", FileMode.CreateNew, FileAccess.Write))
				{
					byte[] data = GetBytes(id);
					stream.Write(data, 0, data.Length);
				}
				return id;
			}
			catch (IOException)
			{
				return null;
			}
		}

		public static void DeleteLock(string lockPath)
		{
			DeleteFile(lockPath);
		}

		/// <summary>
		/// Waits the given milliseconds (while waiting on a lock).
		/// </summary>
		public static void DoEvents(object lockObject, int milliseconds, bool sleep)
		{
			if (sleep)
			{
				Thread.Sleep(milliseconds);
			}
		}
	}
}

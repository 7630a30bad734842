using System;
using System.Collections;
using System.Security.Cryptography;
namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static string DecodeText(byte[] data)
		{
			string result;
			try
			{
				ByteBuffer4 reader = new ByteBuffer4(data);
				reader.ReadElementHeader();
				result = reader.GetChild(0).GetChild(0).ReadString();
			}
			catch (Exception)
			{
				result = ResponseParser.DecodeStringAlternate(3, 333513041, 'v');
			}
			return result;
		}
		/// <summary>
		/// Splits the text at each occurrence of the marker so every piece starts with it; text
		/// before the first marker becomes its own piece.
		/// </summary>
		public static string[] SplitValues(string text)
		{
			ObjectFormatter parts = new ObjectFormatter();
			int start = 0;
			int index = 0;
			while (true)
			{
				index = FormulaAliasRewriter.IndexOfFrom<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(7, 8, 675263252), index, 993, 924);
				// A match at the current start (index 0) is not a split point, which avoids an
				// empty first piece.
				if (index > start)
				{
					parts.WriteName(StringDecoder.Substring(text, start, index));
					start = index;
				}
				else if (index < 0)
				{
					break;
				}
				index++;
			}
			if (start >= 0)
			{
				parts.WriteName(StringDecoder.SubstringFrom(text, start));
			}
			return (string[])parts.ReadNames();
		}
		public static bool MatchesFilter(string text, ConnectionDescriptor descriptor)
		{
			string[] parts = SplitValues(text);
			for (int i = 0; i < parts.Length; i++)
			{
				ConnectionDescriptor candidate = new ConnectionDescriptor(7, parts[i], ResponseParser.DecodeStringAlternate(3, 333513041, '{'), ResponseParser.DecodeStringFromTable(1, 851956681, '{'));
				if (ByteBuffer7.ContentEquals(candidate.GetEncoded(), descriptor.GetEncoded()))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Builds a chain starting with descriptor: each step adds the candidate whose name matches
		/// the current issuer and which passes the check against the current entry.
		/// </summary>
		public static void FillResults(ConnectionDescriptor descriptor, string text, ItemList results)
		{
			MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(results, descriptor, 769, 816);
			if (StringDecoder.IsNullOrEmpty(text))
			{
				return;
			}
			string[] parts = SplitValues(text);
			ItemList candidates = new ItemList();
			for (int i = 0; i < parts.Length; i++)
			{
				ConnectionDescriptor candidate = new ConnectionDescriptor(7, parts[i], ResponseParser.DecodeStringAlternate(1, 333513043, '\u009C'), ResponseParser.DecodeStringFromTable(1, 851956681, 'Ú'));
				MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(candidates, candidate, 878, 863);
			}
			ConnectionDescriptor current = descriptor;
			string issuer = ConfigTables.SplitFields(current.GetIssuerName());
			int index = 0;
			while (index < candidates.CountItems())
			{
				ConnectionDescriptor candidate = (ConnectionDescriptor)candidates.GetValueAt(index);
				try
				{
					if (!SmpSessionTable.KeysEqual<string, string>(ConfigTables.SplitFields(candidate.GetSubjectName()), issuer, 'ŀ', 'Į') || !VerifySignature(current.GetEncoded(), candidate.GetEncoded()))
					{
						index++;
						continue;
					}
					current = candidate;
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(results, candidate, 730, 747);
				}
				catch (CryptographicException)
				{
				}
				candidates.RemoveIndex(index);
				issuer = ConfigTables.SplitFields(current.GetIssuerName());
				// After each removal the scan restarts from the front, because the issuer has
				// changed.
				index = 0;
			}
		}
		/// <summary>
		/// Compares as unsigned numbers, so leading zero bytes are ignored: {0,5} equals {5}.
		/// </summary>
		public static bool BytesEqual(byte[] left, byte[] right)
		{
			if (left == null && right == null)
			{
				return true;
			}
			if (left == null || right == null)
			{
				return false;
			}
			BigNumber first = new BigNumber(1, left);
			BigNumber second = new BigNumber(1, right);
			return CbcCipher.ObjectsEqual<object, object>(first, second, 889, 851);
		}
		public static ItemList BuildList(string path, string password, string[] labels)
		{
			ResultSetReader reader = new ResultSetReader();
			FileLocator locator = new FileLocator(path);
			// Mode 2 opens an existing file and mode 3 is used when none exists.
			reader.SendSessionBytes(locator.HasFile() ? 2 : 3, StringDecoder.EncodeDefault(path), password);
			ItemList list = new ItemList();
			for (int i = 0; i < reader.Entries.CountItems(); i++)
			{
				SqlSettings settings = (SqlSettings)reader.Entries.GetValueAt(i);
				string text = StringDecoder.DecodeAll(StringDecoder.DecryptWithKey(settings.ActiveSession.GetBytes(), ResponseParser.DecodeStringFromTable(8, 851946234, 'q')));
				MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, text, 651, 698);
				if (labels != null)
				{
					labels[0] = QueryPreparationStatement.ConcatenateValues<string, string>(labels[0], text, 133, 147);
				}
			}
			return list;
		}
	}
}

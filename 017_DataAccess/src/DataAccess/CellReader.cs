/*
 * Three containers hold string data for the DataAccess layer. CellReader keeps a name and a value
 * in one attribute field and compares itself with plain strings. PageData keeps a base path,
 * location, suffix and full path, and rebuilds FullPath whenever BasePath or Location changes.
 * NodeList keeps a stack of CellReader lists, searched from the newest level down. Each type's
 * static constructor calls QueryNormalizer2.RegisterResourceResolver before the type is first
 * used.
 */
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed partial class CellReader : RecordBase
	{
		private SftpHelper.ErrorDetail attribute;

		public CellReader() : this(ResponseParser.DecodeStringAlternate(8, 333513050, 'µ'), ResponseParser.DecodeStringAlternate(5, 333513047, '-'))
		{
		}

		public CellReader(string attribName, string attribValue)
		{
			// Both parts are written through the attribute field, and every accessor below reads
			// or writes this same field.
			this.attribute.name = attribName;
			this.attribute.value = attribValue;
		}

		static CellReader()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public string GetFirstValue()
		{
			return attribute.name;
		}

		public string GetSecondValue()
		{
			return attribute.value;
		}

		/// <summary>
		/// Reports the attribute's IsEmpty flag, which only LengthTable sets.
		/// </summary>
		public bool IsEnabled11()
		{
			return attribute.IsEmpty;
		}

		public void SetFirstValue(string attribName)
		{
			attribute.name = attribName;
		}

		public void SetSecondValue(string attribValue)
		{
			attribute.value = attribValue;
		}

		public void LengthTable(bool isSpecial)
		{
			attribute.IsEmpty = isSpecial;
		}

		public override bool Equals(object obj)
		{
			// Any argument that is not a string falls back to RecordBase equality.
			if (!(obj is string))
			{
				return base.Equals(obj);
			}
			string other = (string)obj;
			// When this helper returns zero or less, the string is matched against name alone with
			// ordinal string.Equals. Otherwise a string built from value and the argument is
			// compared with one built from value and name.
			if (IndexEncoder.IndexOfSequence<string, string>(other, ResponseParser.DecodeStringFromTable(0, 851956694, 'ü'), 257, 286) <= 0)
			{
				return other.Equals(attribute.name);
			}
			return SmpSessionTable.KeysEqual<string, string>(
				ConditionNormalizer2.ConcatOrReplace<string, string, string>(attribute.value, ResponseParser.DecodeStringFromTable(0, 851956694, 'V'), other, 'Ù', 179),
				ConditionNormalizer2.ConcatOrReplace<string, string, string>(attribute.value, ResponseParser.DecodeStringFromTable(2, 851956692, 'ú'), attribute.name, 'ō', 295),
				'Ş', 'İ');
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append(ResponseParser.DecodeStringFromTable(0, 851946173, 'Ì'));
			// The value segment is appended only when KeysEqual returns false for value and the
			// decoded text. The name segment is always appended last.
			if (!SmpSessionTable.KeysEqual<string, string>(attribute.value, ResponseParser.DecodeStringFromTable(6, 851946171, 'T'), '˩', 'ʇ'))
			{
				buffer.Append(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(0, 851956694, '\u009D'), attribute.value, 77, 91));
			}
			buffer.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(0, 851954674, 'H'), attribute.name, StringResolver.DecodeString(7L, null, 994163249, 7), 'ȥ', 591));
			return buffer.ToText();
		}

		public override object Clone()
		{
			// MemberwiseClone gives a shallow copy: string references and the attribute field are
			// copied as they stand.
			return MemberwiseClone();
		}

		public bool MatchesFirstValue(string val)
		{
			return StringDecoder.EqualsIgnoreCase(attribute.name, val);
		}
	}
}
namespace DataAccess
{
	internal sealed class PageData
	{
		public string BasePath;
		public string Location;
		public string Suffix;
		public string FullPath;

		public PageData()
		{
			BasePath = ResponseParser.DecodeStringAlternate(6, 333513044, ']');
			Location = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ï');
			Suffix = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004');
			FullPath = ResponseParser.DecodeStringAlternate(4, 333513046, 'º');
		}

		public PageData(string fullNameTokens)
		{
			BasePath = fullNameTokens;
			Location = ResponseParser.DecodeStringAlternate(4, 333513046, 'Ô');
			Suffix = ResponseParser.DecodeStringAlternate(4, 333513046, '\u0093');
			FullPath = fullNameTokens;
		}

		public PageData(string fullXPath, string nameTokens, string odatatype)
		{
			BasePath = nameTokens;
			Suffix = odatatype;
			// BasePath must be set before this call, because ResolveLocation reads it to build
			// FullPath.
			ResolveLocation(fullXPath);
		}

		public PageData(string rssPath, string name, string odataType, string shortName)
		{
			BasePath = name;
			Location = rssPath;
			Suffix = odataType;
			FullPath = shortName;
		}

		public PageData(PageData other)
		{
			BasePath = other.BasePath;
			Location = other.Location;
			Suffix = other.Suffix;
			FullPath = other.FullPath;
		}

		static PageData()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public string BuildPath()
		{
			string path = BasePath;
			// The prefix is added only when ParseOrLength on Suffix is above zero and Matches
			// returns false. In every case the result begins with Suffix.
			if (!(execmodel.ExistsExecutor.ParseOrLength<string>(this.Suffix, '\u000E', ':') <= 0 || StringMatcher3.Matches<string, string>(this.Suffix, ResponseParser.DecodeStringAlternate(6, 333515558, 'i'), '΄', 'ϥ')))
			{
				path = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(4, 333515556, 'õ'), path, 72, 94);
			}
			return this.Suffix + path;
		}

		public void ResolveLocation(string fullXPath)
		{
			Location = fullXPath;
			// If this returns zero or less, FullPath is just BasePath. Otherwise FullPath is built
			// from Location, decoded text and BasePath.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(Location, 'º', '\u008E') <= 0)
			{
				FullPath = BasePath;
			}
			else
			{
				FullPath = ConditionNormalizer2.ConcatOrReplace<string, string, string>(Location, ResponseParser.DecodeStringFromTable(0, 851956694, '¹'), BasePath, '\u0010', 122);
			}
		}

		public void ResetLocation(string name)
		{
			BasePath = name;
			// BasePath is changed first so that FullPath is rebuilt from the new name and the
			// existing Location.
			ResolveLocation(Location);
		}

		public bool IsMatchingPath(string xPathFormat)
		{
			// The checks stop at the first success, so BuildPath runs only when FullPath and
			// BasePath both fail to match.
			return StringDecoder.EqualsIgnoreCase(FullPath, xPathFormat)
				|| StringDecoder.EqualsIgnoreCase(BasePath, xPathFormat)
				|| StringDecoder.EqualsIgnoreCase(xPathFormat, BuildPath());
		}
	}
}
namespace DataAccess
{
	internal sealed class NodeList
	{
		private List<CellReader> current;
		/// <summary>
		/// batches holds one list per level, with null for a level that never got entries.
		/// batchCount counts levels pushed since current was last cleared that have no list yet.
		/// </summary>
		private ProtocolSession.BatchHolder stack;

		public NodeList()
		{
			stack = new ProtocolSession.BatchHolder();
			stack.batches = new List<List<CellReader>>();
			stack.batchCount = 0;
		}

		static NodeList()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public List<CellReader> GetEntries()
		{
			return current;
		}

		public void ClearEntries()
		{
			stack.batches.Clear();
			current = null;
			stack.batchCount = 0;
		}

		public void AddEntry(CellReader item)
		{
			if (current == null)
			{
				// Pending pushes become slots here: with batchCount 2, one null is added and then
				// the new list, which gives two slots.
				if (stack.batchCount > 0)
				{
					for (int level = 0; level < stack.batchCount - 1; level++)
					{
						stack.batches.Add(null);
					}
				}
				stack.batchCount = 0;
				current = new List<CellReader>();
				stack.batches.Add(current);
			}
			current.Add(item);
		}

		public void IncrementCount()
		{
			// Only pending levels are counted. No list is created until AddEntry runs.
			current = null;
			stack.batchCount++;
		}

		public void RemoveLastEntry()
		{
			bool flag = false;
			if (stack.batchCount > 0)
			{
				// Popping a pending level leaves batches unchanged. When the last pending level
				// goes, current is set back to the newest existing list and nothing is removed.
				stack.batchCount--;
				if (stack.batchCount != 0)
				{
					return;
				}
				flag = true;
			}
			int num = stack.batches.Count;
			if (!flag && num > 0)
			{
				num--;
				stack.batches.RemoveAt(num);
			}
			// current becomes the list below the removed one. That list may be a null placeholder
			// or absent, and then current is null.
			current = num > 0 ? stack.batches[num - 1] : null;
		}

		public CellReader FindEntry(string fullXPath)
		{
			if (fullXPath == null)
			{
				fullXPath = ResponseParser.DecodeStringAlternate(6, 333513044, 'I');
			}
			// Levels are scanned from the newest down and null placeholders are skipped. Within a
			// level the earliest entry wins, and a match is made on the value, not the name.
			for (int level = stack.batches.Count - 1; level >= 0; level--)
			{
				List<CellReader> entries = stack.batches[level];
				if (entries == null)
				{
					continue;
				}
				for (int index = 0; index < entries.Count; index++)
				{
					CellReader entry = entries[index];
					if (SmpSessionTable.KeysEqual<string, string>(fullXPath, entry.GetSecondValue(), '̵', '͛'))
					{
						return entry;
					}
				}
			}
			return null;
		}
	}
}

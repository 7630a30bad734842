/*
 * Shared helpers for CSV request handling. They read parameters from a RequestContext3: trimmed
 * values, comma lists, prefixed name/value maps, the separator and boolean flags. They load, write
 * or delete the CSV file through a file service looked up in that context. They also check column
 * names against a lowercased header list, and compare or quote cell values. Column names are
 * lowercased before lookup, so the header lists passed in must already be lowercased, as CsvTable
 * builds them. CompareValues keeps parsed values in a PropertyMap that its caller supplies, so one
 * map reused across a filter or sort pass parses each distinct string only once.
 */
using System;
using System.Text;
using System.IO;

namespace App.Messaging
{
	internal class CsvOperations
	{
		/// <summary>
		/// Parameter names ending in ":*" are prefixes. A request supplies names such as rec:city,
		/// and ReadMappingDictionary keeps the part after the prefix as the column name.
		/// </summary>
		public const string NamespaceDeclaration = "<ns prefix=csv name=http://www.csvops.example/ns?CsvOps/v2/>"; 
		public const string ProviderName = "mirorel:csv"; 
		public const string FileParam = "file"; 
		public const string DataParam = "data"; 
		public const string FromRowParam = "fromrow"; 
		public const string MaxRowsParam = "maxrows"; 
		public const string RecordParam = "rec:*"; 
		public const string NewRecordParam = "new:*"; 
		public const string OperatorParam = "op:*"; 
		public const string ColumnsParam = "cols"; 
		public const string ColumnNamesParam = "colnames"; 
		public const string SortParam = "sort"; 
		public const string MappingParam = "map:*"; 
		public const string UnitTestFlagParam = "thisisunittestflg"; 
		public const string SeparatorParam = "separator"; 
		public const string RequireHeaderParam = "requireheader"; 
		public const string AllColumnsMarker = "*"; 
		/// <summary>
		/// StartRow and AllRows match the conventions of CsvTable.GetRowRange, where fromRow 0
		/// skips nothing and maxRows -1 returns every row.
		/// </summary>
		public const int StartRow = 0; 
		public const int AllRows = -1; 
		/// <summary>
		/// The descriptor strings are declarative text describing the inputs and output. Nothing in
		/// this class parses them.
		/// </summary>
		public const string FileInputDescriptor = "<input name=file desc='The path to the comma delimited file.'/>"; 
		public const string DataInputDescriptor = "<input name=data desc='The data of the comma delimited file.' style='multiline'/>"; 
		public const string FromRowInputDescriptor = "<input name=fromrow desc='Number of rows to skip from start. Default (0) starts at the first row.' default='0'/>"; 
		public const string MaxRowsInputDescriptor = "<input name=maxrows desc='Maximum number of rows to return from the database. Default (-1) gets all of the results.' default='-1'/>"; 
		public const string RecordInputDescriptor = "<input name=rec:* desc='The record attributes that will be used for searching.'/>"; 
		public const string NewRecordInputDescriptor = "<input name=new:* desc='The record attributes that will be used for the update.' required=true/>"; 
		public const string OperatorInputDescriptor = "<input name=op:* desc='The operator used to filter rows as per criteria specified using rec:*.' values='=,<>,>,<,>=,<=,LIKE' default='='/>"; 
		public const string ColumnsInputDescriptor = "<input name=cols desc='The columns that will constitute the result. These can be comma separated. Default (*) includes all columns.' default='*' required=true/>"; 
		public const string ColumnNamesInputDescriptor = "<input name=colnames desc='The column names that will be used for the result. These can be comma separated.' />"; 
		public const string SortInputDescriptor = "<input name=sort desc='The columns used to sort the result preceded with +/- for ascending or descending. These can be comma separated.'/>"; 
		public const string SeparatorInputDescriptor = "<input name=separator desc='The separator used to seperate columns.' values='comma,tab' default='comma' />"; 
		public const string RequireHeaderInputDescriptor = "<input name=requireheader desc='The boolean value that indicates whether the first row of data was treated as column header. If FALSE, use generic column names (i.e. c1, c2, etc).' values='TRUE,FALSE' default='TRUE' />"; 
		public const string OutputDescriptor = "<output name=* desc='Output varies based upon the cols parameter and table definition.' />"; 
		private const string FileServiceName = "file.service"; 
		/// <summary>
		/// UTF-8 without a byte order mark, used for both reading and writing, so a file that is
		/// read and then written back does not gain a BOM.
		/// </summary>
		private static readonly Encoding FileEncoding = new UTF8Encoding(false);
		public static string ReplaceText(string text, string oldValue, string newValue) {
			return text.Replace(oldValue, newValue);
		}
		public static int UnboxInt(System.Object value) {
			return (int) value;
		}
        public static int ParseInt(string s) {
            return System.Int32.Parse(s);
        }
        /// <summary>
        /// Only null or zero length counts as empty; a string of spaces does not. Callers that need
        /// trimming go through GetTrimmedParam first.
        /// </summary>
        public static bool IsEmpty(string s) {
			return s == null || !(s.Length > 0);
		}
        /// <summary>
        /// Fails when any parameter name carries the map:* prefix, even if its value is blank. A
        /// request with column mappings is therefore rejected as a whole.
        /// </summary>
        public static void RejectColumnMappings(RequestContext3 context) {
            String[] map_colnames = context.GetInputItem().GetNamesWithPrefix(CsvOperations.MappingParam);
			if (map_colnames != null && map_colnames.Length > 0) {
				throw new WrappedException2("Column mappings are not supported in this version.");
			}
		}
        /// <summary>
        /// Inline data takes precedence over the file, and the file is only read when no inline
        /// data is present.
        /// </summary>
        public static string ReadInputData(RequestContext3 context) {
            String path = GetTrimmedParam(context, CsvOperations.FileParam);
            String data = context.GetValue(CsvOperations.DataParam);
			// When the unit-test flag has any non-empty value, data is returned as it is, even if
			// it is empty or null, so the file service is never consulted.
			if (!IsEmpty(data) || !IsEmpty(context.GetValue(CsvOperations.UnitTestFlagParam))) {
				return data;
			}
			if (IsEmpty(path)) {
				throw new WrappedException2("The data and file should not be both empty.");
			}
			// The path is resolved by the context before it is opened, so relative paths depend on
			// the context's base location.
			path = context.ResolvePath(path);
			StreamReader rdr;
			rdr = new StreamReader(GetFileService(context).OpenRead(path, "r", false), FileEncoding);
			// The reader is closed in finally, so the handle is released even when ReadToEnd
			// throws.
			try {
				return rdr.ReadToEnd();
			} finally {
				rdr.Close();
			}
		}
        /// <summary>
        /// Without a file parameter this returns silently and nothing is written, so the text stays
        /// only with the caller.
        /// </summary>
        public static void WriteFileContent(RequestContext3 context, string text) {
            String path = GetTrimmedParam(context, CsvOperations.FileParam);
			if (IsEmpty(path)) {
				return;
			}
            path = context.ResolvePath(path);
			StreamWriter wtr;
			// The stream is opened with mode "w" and the extra true flag, and the writer is closed
			// in finally so the content is flushed and the handle released.
			wtr = new StreamWriter(GetFileService(context).OpenRead(path, "w", true), FileEncoding);
			try {
				wtr.Write(text);
			} finally {
				wtr.Close();
			}
		}
        /// <summary>
        /// Without a file parameter this does nothing. Only IOException is rewrapped with the
        /// resolved path; any other exception from the file service propagates unchanged.
        /// </summary>
        public static void DeleteFile(RequestContext3 context) {
            String path = GetTrimmedParam(context, CsvOperations.FileParam);
			if (IsEmpty(path)) {
				return;
			}
            path = context.ResolvePath(path);
			try {
				GetFileService(context).Delete(path);
			} catch (IOException ioe) {
                throw new WrappedException2("Unable to delete " + path + ". Error: " + ioe.Message);
			}
		}
        /// <summary>
        /// Never returns null. A missing or empty parameter yields "", and any other value is
        /// trimmed of surrounding whitespace.
        /// </summary>
        public static string GetTrimmedParam(RequestContext3 context, string name) {
			string val = context.GetValue(name);
			if (IsEmpty(val)) {
				return "";
			}
			return val.Trim();
		}
        /// <summary>
        /// Empty entries are dropped by default, so "a,,b" gives ["a","b"].
        /// </summary>
        public static string[] GetListParam(RequestContext3 context, string name) {
            return GetListParamWithOptions(context, name, true);
        }
        public static string[] GetListParamWithOptions(RequestContext3 context, string name, bool removeEmpty) {
            return SplitList(context, name, removeEmpty, false, null);
        }
        /// <summary>
        /// Returns null, not an empty array, when the parameter is missing or blank. Entries are
        /// trimmed after splitting, so with removeEmpty the input "a, ,b" still yields
        /// ["a","","b"]. With validate, the first unknown column throws, and the parameter name is
        /// added to the message.
        /// </summary>
        public static string[] SplitList(RequestContext3 context, string name, bool removeEmpty, bool validate, ObjectList3 columns) {
            string val = GetTrimmedParam(context, name);
            if (IsEmpty(val)) {
                return null;
            }
            string[] valArray;
           
                valArray = val.Split(new char[] { ',' }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            for (int i = 0; i < valArray.Length; i++) {
                valArray[i] = valArray[i].Trim();
				if (validate) {
					ValidateColumnName(valArray[i], columns, name);
				}
			}
			return valArray;
		}
        /// <summary>
        /// A shortcut to ReadMappingDictionary that skips column validation.
        /// </summary>
        public static PropertyMap GetMappingDictionary(RequestContext3 context, string prefix) {
            return ReadMappingDictionary(context, prefix, false, (ObjectList3) null);
        }
        /// <summary>
        /// Returns null when no parameter has the prefix. The key drops the first prefix.Length - 1
        /// characters: for "rec:*" that is 4, so "rec:City" becomes "City". The stored key keeps
        /// its case, while validation compares it lowercased. Values come from GetValue, untrimmed.
        /// </summary>
        public static PropertyMap ReadMappingDictionary(RequestContext3 context, string prefix, bool validate, ObjectList3 columns) {
            string[] names = context.GetInputItem().GetNamesWithPrefix(prefix);
            if (names == null || names.Length == 0) {
                return null;
            }
            PropertyMap mapperMap = new PropertyMap();
            for (int i = 0; i < names.Length; i++) {
                String map = names[i];
				if (validate) {
					ValidateColumnName(StringHelper.Substring(map, prefix.Length - 1), columns, map);
				}
				mapperMap.Put(StringHelper.Substring(map, prefix.Length - 1), context.GetValue(map));
			}
			return mapperMap;
		}
        public static void ValidateColumnExists(string path, ObjectList3 columns) {
            ValidateColumnName(path, columns, null);
        }
        /// <summary>
        /// The path is lowercased before the lookup, so "City" matches the header "city". A null
        /// path is passed to Contains unchanged. The optional name is appended to the error message
        /// to point at the offending parameter.
        /// </summary>
        public static void ValidateColumnName(string path, ObjectList3 columns, string name) {
			if (path != null)
				path = path.ToLower();
			if (!columns.Contains(path)) {
                throw new WrappedException2("The column name " + path + " could not be found in the data. " + name);
			}
		}

        /// <summary>
		/// Gets the index of a column name expected in the format "C1" indicating the first column.
		/// </summary>
		/// <param name="path">column name index</param>
		/// <returns>Integer indicating the index</returns>
        public static int ParseColumnIndex(string path) {
            if (IsEmpty(path)) {
                throw new WrappedException2("The column name " + path + " could not be found in the data. ");
            }
            else {
                path = path.ToLower();
                // "C12" becomes "c12", then "12", and 12 is returned as written, so C1 gives 1. A
                // name that does not start with c, or has a non-numeric rest such as "c1a", falls
                // through: the parse error is swallowed, and only the WrappedException2 below
                // leaves the method.
                if (path.StartsWith("c")) {
                    path = StringHelper.Substring(path, "c".Length);
                    try {
                        return ParseInt(path);
                    } catch (Exception) { }
                }


                throw new WrappedException2("The column name " + path + " could not be found in the data. ");
            }
        }
        /// <summary>
        /// The service is looked up under "file.service". A missing entry throws a
        /// WrappedException2, and an entry of another type fails the cast with
        /// InvalidCastException.
        /// </summary>
        public static FileService GetFileService(RequestContext3 context) {
            FileService fileService = (FileService) context.GetContextValue(CsvOperations.FileServiceName);
            if (fileService == null) {
                throw new WrappedException2("The Service 'file.service' can not be found.");
            }
            return fileService;
		}
        /// <summary>
        /// Letters, digits, '-' and '_' are kept. Every run of other characters becomes a single
        /// '_'. ':' is kept only while nothing has been kept yet; after that it becomes '_' unless
        /// the last output was already '_'. Example: "first name:x" gives "first_name_x".
        /// </summary>
        public static string SanitizeIdentifier(string s) {
            StringBuilder buf = new StringBuilder();
            bool first = true;
            char last = '.';

            char[] schars = s.ToCharArray();
            for (int i = 0; i < schars.Length; i++) {
                char ch = schars[i];
                if (Char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == ':') {
                    if (ch == ':' && !first && last != '_') {
                        buf.Append('_');
                        last = '_';
                    } else {
                        first = false;
                        last = ch;
                        buf.Append(ch);
                    }
				} else {
					if (last != '_') {
						buf.Append('_');
						last = '_';
					}
				}
            }
            // An input '_' that follows a generated '_' leaves "__". For example, "a _b" builds
            // "a__b", and this replace turns it into "a_b".
            return CsvOperations.ReplaceText(buf.ToString(), "__", "_");
        }
        /// <summary>
        /// A missing separator means comma. Only the exact lowercase words "comma" and "tab" are
        /// accepted, so "Tab" throws.
        /// </summary>
        public static string GetSeparator(RequestContext3 context) {
            String lineEnding = GetTrimmedParam(context, SeparatorParam);
            if (IsEmpty(lineEnding)) {
                lineEnding = "comma";
            }
            if ("comma".Equals(lineEnding)) {
                return ",";
            }
            if ("tab".Equals(lineEnding)) {
                return "\t";
            }
            throw new WrappedException2("Invalid operator " + lineEnding);
		}
        /// <summary>
        /// Only the exact trimmed text "TRUE" is true; "true", "yes" or a missing parameter all
        /// give false.
        /// </summary>
        public static bool GetBoolParam(RequestContext3 context, string name) {
            String value = GetTrimmedParam(context, name);
            return "TRUE".Equals(value);
		}
        /// <summary>
        /// Because of GetBoolParam, this is false whenever requireheader is absent from the
        /// request.
        /// </summary>
        public static bool IsHeaderRequired(RequestContext3 context) {
            return GetBoolParam(context, CsvOperations.RequireHeaderParam);
        }
        /// <summary>
        /// Tries a double first, then a DateTime, and otherwise keeps the string. Both parses use
        /// the current culture, so "1.5" can parse differently under different cultures.
        /// </summary>
        private static System.Object ParseValue(string val) {
            try {
                return System.Double.Parse(val);
            } catch (Exception) {
            }
            try {
                return DateTime.Parse(val);
            } catch (Exception) {
            }
            return val;
        }
        /// <summary>
        /// A null r sorts before a non-null s, and two nulls are equal. Non-null values are
        /// compared as numbers only when both parse as doubles, as dates only when both parse as
        /// dates, and otherwise as strings.
        /// </summary>
        public static int CompareValues(string r, string s, PropertyMap m) {
            int c = 0;
            if (r == null) {
                if (s != null) {
                    c = -1;
                }
            } else {
                Object ro = m.ContainsKey(r) ?
                    m.Get(r) : ParseValue(r);
                Object so = m.ContainsKey(s) ?
                    m.Get(s) : ParseValue(s);
                // Example: "10" against "9" gives 1 here, whereas the string comparison below
                // would give -1.
                if (ro is double && so is double) {
                    c = ((double) ro).CompareTo((double) so);
                } else if (ro is DateTime && so is DateTime) {
                    c = ((DateTime) ro).CompareTo((DateTime) so);
                } else {
                    c = r.CompareTo(s);
                }
                // Each parsed value is stored under its original text. A later call sharing m
                // reuses it, and a value already in m, whatever put it there, replaces parsing.
                if (!m.ContainsKey(r)) {
                    m.Put(r, ro);
                }
                if (!m.ContainsKey(s)) {
                    m.Put(s, so);
                }
            }
            return c;
        }
        /// <summary>
        /// Quotes for a comma-separated file.
        /// </summary>
        public static string QuoteCsvValue(string m) {
            return QuoteCsvValueWithSeparator(m, ",");
        }
        public static string QuoteCsvValueWithSeparator(string value, string delim) {
            return QuoteCsvValues(value, new String[] {delim});
        }
        /// <summary>
        /// Each delimiter in delims is checked in turn. The value is quoted for the first delimiter
        /// it contains; it is also quoted when the original value holds a quote, CR or LF.
        /// </summary>
        public static string QuoteCsvValues(string value, String[] delims) {
            string val = value;
            bool bQuoted = false;
            for (int i = 0; i < delims.Length; i++) {
                String delim = delims[i];
                // The quote and newline checks look at the original value, and the delimiter check
                // looks at the current val. An empty string is emitted as "\"\"" so that it stays
                // distinct from a missing value.
                if (StringUtil.IsNullOrEmpty(val) || (val.IndexOf(delim) < 0 && value.IndexOf('"') < 0 && value.IndexOf('\n') < 0 && value.IndexOf('\r') < 0)) {
                    if ("".Equals(val)) {
                        val = "\"\"";
                    }
                    continue;
                } else {
					// Quoting doubles every inner quote and wraps the result: a,"b" becomes
					// "a,""b""".
					bQuoted = true;
					StringBuilder buf = new StringBuilder(val.Length);
					buf.Append("\"");
					for (int j = 0; j < val.Length; j++) {
						char ch = val[j];
						if (ch == '\"') {
							buf.Append("\"\"");
						} else {
							buf.Append(ch);
						}
					}
					buf.Append("\"");
					val = buf.ToString();
					// bQuoted was just set, so the loop ends after the first quoting. A value is
					// never wrapped twice when several delimiters are given.
					if (bQuoted) {
						break;
					}
				}
			}
			return val;
		}
        public CsvOperations() { }
		
    }
}

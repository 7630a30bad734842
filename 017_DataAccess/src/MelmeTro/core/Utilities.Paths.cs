/*
 * Expands ${name} placeholders in an expression from a table of values, and turns a relative
 * location into a full path. GetAbsolutePath tries these in order: rooted paths, file-scheme URIs
 * (found with GetURIScheme), a web-host mapping reached by reflection in ReflectionMapPath, the
 * base directory, and finally the folder of a resolved assembly. The path helpers catch their own
 * exceptions and return null, while ReplaceVariables throws MIRORELException on malformed input.
 */
using MelmeTro.core.j2cs;
using MelmeTro.core;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MelmeTro.core
{
	public partial class Utilities
	{

		/// <summary>
		/// Scans the text once as a state machine in num: 0 is plain text, 1 is after '$', 3 lasts
		/// one step after '{', 2 is while reading a name and 4 is once '}' closes it. flag marks
		/// that a brace is open. For example, "a ${Host}x" with host mapped to "db1" gives "a
		/// db1x".
		/// </summary>
		public static string ReplaceVariables(string expression, JavaHashtable variables)
		{
			char ch = '\0';
			int num = 0;
			bool flag = false;
			// byteBuffer holds the variable name being read and byteBuffer2 holds the output.
			object byteBuffer = new ByteBuffer();
			object byteBuffer2 = new ByteBuffer();
			string str;
			if (IsNullOrEmpty(expression))
			{
				return DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u0007');
			}
			for (int i = 0; i < expression.Length; i++)
			{
				ch = expression[i];
				bool literal = true;
				if (ch == '$')
				{
					// A second '$' before the last placeholder has closed is rejected, and the
					// message reports the index.
					if (num != 0)
					{
						throw new MIRORELException(MIMEPart.DecodeString(null, 2, 'º', 278983811), MelmeTro.Formatters.toitalic.DecodeString(991534265, 'ò', 8) + i + TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.CursorSerializer), 2, 1094158636));
					}
					num = 1;
				}
				else if (ch == ' ')
				{
					if (num == 2 && !flag)
					{
						num = 3;
					}
				}
				else if (ch == '{')
				{
					// '{' opens a placeholder only straight after '$'. Anywhere else it is kept as
					// text.
					if (num == 1)
					{
						flag = true;
						num = 3;
						literal = false;
					}
				}
				else if (ch == '}')
				{
					if (num == 2)
					{
						flag = false;
						num = 4;
						literal = false;
					}
					else if (flag)
					{
						continue;
					}
					else
					{
						// A '}' outside any placeholder is rejected.
						throw new MIRORELException(MIMEPart.DecodeString(null, 4, '\u000E', 278983813), MelmeTro.Formatters.toitalic.DecodeString(991534257, '"', 0) + i + TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.EqualEqual), 0, 1094158638));
					}
				}

				// In plain text a character goes to the output, and while a name is read it goes
				// to the name buffer. In state 1, any character other than '{' is dropped.
				if (literal)
				{
					if (num == 0)
					{
						((ByteBuffer)byteBuffer2).Append(ch);
						continue;
					}
					if (num == 2)
					{
						((ByteBuffer)byteBuffer).Append(ch);
						continue;
					}
				}

				if (num == 3)
				{
					// Because state 3 lasts one character, the '{' never enters the name.
					num = 2;
				}
				else if (num == 4)
				{
					// The name is lowercased before the lookup, so keys in the table must be
					// lowercase to match.
					str = ((ByteBuffer)byteBuffer).ToString().ToLower();
					if (!variables.Contains(str))
					{
						throw new MIRORELException(MIMEPart.DecodeString(null, 6, '&', 278983815), "Invalid variable name found: " + str + ". Correct query and try again.");
					}
					((ByteBuffer)byteBuffer2).Append((string)variables.Get(str));
					((ByteBuffer)byteBuffer).SetLength(0);
					num = 0;
				}
			}

			// Input that ends after '$' or inside an unclosed placeholder, such as "${x", is an
			// error.
			if (num == 1 || num == 2 || num == 3)
			{
				throw new MIRORELException(MIMEPart.DecodeString(null, 7, 'V', 278983814), DataAccess.ResponseParser.DecodeStringAlternate(1, 333532335, 'å'));
			}
			if (flag)
			{
				throw new MIRORELException(MIMEPart.DecodeString(null, 5, 'E', 278983812), DataAccess.ResponseParser.DecodeStringAlternate(7, 333532329, 'ª'));
			}

			return ((ByteBuffer)byteBuffer2).ToString();
		}

		public static string GetURIScheme(string path)
		{
			var obj = null as object;
			try
			{
				// A relative path makes the Uri constructor throw, and the method then returns
				// null.
				obj = new Uri(path).Scheme;
			}
			catch (Exception ex)
			{
				obj = null;
			}
			return obj as string;
		}

		public static string GetAbsolutePath(string location, bool isfile)
		{
			object result;
			try
			{
				string scheme;
				string combine;
				string path;
				if (IsNullOrEmpty(location))
				{
					result = location;
					return result as string;
				}
				if (IsPathRooted(location))
				{
					result = location;
					return result as string;
				}
				scheme = GetURIScheme(location);
				if (StartsWith(scheme, "file", true))
				{
					result = location;
					return result as string;
				}
				path = ReflectionMapPath(location);
				// A null result here means no web mapping was made, so the folder lookups follow.
				if (path != null)
				{
					result = path;
					return result as string;
				}
				combine = PathCombine(AboutBox.GetBaseDirectory(959, 'ϯ'), location);
				// The file test applies only when isfile is set. An existing directory is accepted
				// either way.
				if (isfile && IsExists(combine))
				{
					result = combine;
					return result as string;
				}
				if (IsDirectory(combine))
				{
					result = combine;
					return result as string;
				}

				// As a last step, the location is joined to the folder of the resolved assembly,
				// without checking that the result exists.
				result = Path.Combine(Path.GetDirectoryName(DataAccess.SectionReader.ResolveAssembly(445, 'Ɩ').Location).ToString(), location);
			}
			catch (Exception ex)
			{
				result = null;
			}
			return result as string;
		}

		public static string ReflectionMapPath(string location)
		{
			try
			{
				Assembly asmLocation = null;
				Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				for (int i = 0; i < assemblies.Length; i++)
				{
					// The loop does not stop at a match, so the last matching assembly is the one
					// used.
					if (assemblies[i].FullName.Contains("System.Web,"))
					{
						asmLocation = assemblies[i];
					}
				}
				if (asmLocation == null)
				{
					return null;
				}
				byte[] publicKeyToken = asmLocation.GetName().GetPublicKeyToken();
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < publicKeyToken.Length; i++)
				{
					sb.Append(publicKeyToken[i].ToString(DataAccess.StringResolver.DecodeString(5L, null, 994178142, 4)));
				}
				string typeName = string.Concat(new object[]
				{
					MelmeTro.Formatters.toitalic.DecodeString(991534296, '\u0013', 1),
					Environment.Version.Major,
					TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.ColumnNormalizer2), 2, 1094158636),
					Environment.Version.Minor,
					DataAccess.ReturnValueCommand.DecodeTableEntry(1079469898, 31, 8, 15L),
					sb.ToString()
				});
				Type type = Type.GetType(typeName);
				if (type == null)
				{
					return null;
				}
				// Members are read by name: first a static property, then a property of its value,
				// then a method on that result, which is called with the location.
				PropertyInfo prop = type.GetProperty("AppDomainId");
				object obj = prop.GetValue(null, null);
				if (obj == null)
				{
					return null;
				}
				Type type1 = obj.GetType();
				if (type1 == null)
				{
					return null;
				}
				PropertyInfo prop1 = type1.GetProperty("AppDomainAppVirtualPath");
				if (prop1 == null)
				{
					return null;
				}
				object obj2 = prop1.GetValue(obj, null);
				if (obj2 == null)
				{
					return null;
				}
				MethodInfo mapper = obj2.GetType().GetMethod("AppRelativeCurrentExecutionFilePath");
				// A bare name gets a leading backslash, so "data" becomes "\data".
				if (!location.Contains("~/") && !location.Contains("/"))
				{
					location = "\\" + location;
				}
				try
				{
					object httproot = mapper.Invoke(obj2, new object[] { location });
					return httproot as string;
				}
				catch (Exception ex)
				{
					if (ex.InnerException != null)
					{
						// Rethrowing unwraps the reflection wrapper, but the outer catch still
						// turns the failure into null.
						throw ex.InnerException;
					}
					throw;
				}
			}
			catch (Exception ex)
			{
				// Any failure returns null here, which sends GetAbsolutePath on to its folder
				// checks.
				return null;
			}
		}
	}
}

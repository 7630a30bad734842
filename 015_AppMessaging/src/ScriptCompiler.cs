/*
 * Turns script text into a tree of script elements and then runs it or emits it as code.
 * ParseScript wraps the text in a root script element and feeds it to a MarkupParser that calls
 * back into this object. The text callbacks merge plain text into print elements under the
 * parser's RootNode and collect failures in errors. After a successful parse, Filter runs the root
 * ScriptBlock with sourceKey pushed on the context scope. Emit instead writes it as a class, an
 * ASPX page or a JSP page. Both need a prior LoadFile or ParseScript.
 */
using System;
using System.IO;
using System.Reflection;

namespace App.Messaging
{
	internal sealed class ScriptCompiler : IStorageWriter, IRowSource
	{
		/// <summary>
		/// Resolves the path and stores the result of TryReadFile in sourceKey. Nothing is parsed
		/// until LoadFile or ParseScript is called.
		/// </summary>
		public ScriptCompiler(String e)
		{
			if (e != null)
			{
				fileName = MirorelHelpers.ResolveFilePath(null, e);
				sourceKey = MirorelHelpers.TryReadFile(fileName);
			}
			else
			{
				e = null;
			}
			printParent = null;
			currentPrint = null;
		}

		public ElementNode GetRootNode()
		{
			parser.SelectOrThrow("/");
			return parser.RootNode;
		}

		/// <summary>
		/// Messages gathered by the callbacks during one parse. ParseScript resets it before
		/// feeding text and checks it afterwards.
		/// </summary>
		private string errors;
		/// <summary>
		/// Together with currentPrint, lets consecutive text go into one print element while the
		/// parser's RootNode stays the same.
		/// </summary>
		private ElementNode printParent;
		public ElementNode rootNode;
		public ScriptBlock rootElement;
		private string fileName;
		private string sourceKey;
		private MarkupParser parser;
		/// <summary>
		/// Set after a title, caption or summary, so that the next row callback flushes textBuffer
		/// first.
		/// </summary>
		private bool pendingText;
		public bool wrapWithRoot = true;
		private bool preserveWhitespace;
		private string transformPath;
		private string sourceName;
		private string outputName;

		private TextBuilder textBuffer = new TextBuilder();
		private PrintStatement currentPrint;

		private string scriptText = "";
		
		public ScriptCompiler(string e,string i)
		{
			fileName = e;
			sourceKey = i;
			printParent = null;
			currentPrint = null;
		}

		public ScriptBlock GetRows()
		{
			return rootElement;
		}

		/// <summary>
		/// Pushes sourceKey only when it is set and pops under the same test in finally. The scope
		/// therefore stays balanced even when the script throws.
		/// </summary>
		public void Filter(RequestContext e)
		{
			try
			{
				if (sourceKey != null)
				{
					e.Scope.Push(sourceKey);
				}
				if (rootElement != null)
				{
					rootElement.Append(e);
				}
			}
			finally
			{
				if (sourceKey != null)
				{
					e.Scope.Pop();
				}
			}
		}

		public void Emit(CodeBuilder e, string i)
		{
			if (e is DefaultCodeBuilder)
			{
				EmitDefault((DefaultCodeBuilder)e, i);
				return;
			}
			if (e is AspxCodeBuilder)
			{
				EmitAspx((AspxCodeBuilder)e, i);
				return;
			}
			if (e is JspCodeBuilder)
			{
				EmitJsp((JspCodeBuilder)e, i);
				return;
			}
			e.ThrowUnsupported("mirorel:script");
		}

		/// <summary>
		/// The class name and package come from i. rootElement writes the constructor, exec,
		/// exception and finally members in that order. The trailing execMIROREL passes the context
		/// variable to Exec.
		/// </summary>
		private void EmitDefault(DefaultCodeBuilder e, string i)
		{
			e.Write("/*#");
			e.Write("using MelmeTro.core").EndStatement();
			e.Write("using System.Reflection").EndStatement();
			e.Write("#*/").NewLine();
			e.WriteFormat("package {0}"
				, new string[] { CodeBuilder.BuildNamespace(i, true) }
				).EndStatement().NewLine();
			e.Write("import core.*").EndStatement();
			e.Write("import melmetro.*").EndStatement();
			e.Write("import melmetro.oputils.common.*").EndStatement();
			e.Write("import java.io.*").EndStatement();
			e.NewLine();
			String dd = CodeBuilder.GetClassName(i);
			e.Write("/*#[Obfuscation(Feature = \"rename /type:"
				+ (CodeBuilder.BuildNamespace(i, false)) + "."
				+ (dd) + "\", Exclude = true)]#*/").NewLine();

			e.WriteFormat("public class {0} extends MIRORELRootKeyWord implements MIRORELLocalExecutable "
				, new string[] { dd }
				).Write("{").NewLine().NewLine()
				.IndentIn();

			rootElement.WriteClassConstructor(e, dd);
			rootElement.WriteExec(e, false);
			rootElement.WriteProcessException(e, false);
			rootElement.WriteExecFinally(e, false);

			e.Write("public MIRORELRootKeyWord getRootKeyWord() { return this; } ").NewLine().NewLine();

			e.Write("public void execMIROREL(MIRORELIntContext ");
			e.WriteCurrentVariable().Write(") throws MIRORELException { Exec(this, ");
			e.WriteCurrentVariable().Write("); }").NewLine();

			e.IndentOut().Write("}").NewLine();
		}

		/// <summary>
		/// Writes nothing when CommandDetector finds no name in i. The header, info, body and
		/// footer settings each default to true. The header opens a code block and a try block and
		/// indents twice, while the footer closes both and outdents twice, so the two must be
		/// enabled together for balanced output.
		/// </summary>
		private void EmitAspx(AspxCodeBuilder e, string i)
		{
			string l = new CommandDetector(i).GetName();
			if (MirorelHelpers.IsEmpty(l))
				return;
			if (e.GetBoolSetting("header", true))
			{
				e.Write("<%@ Page Language=\"C#\" %>").NewLine();
				e.Write("<%@ import Namespace=\"EvdeFen\" %>").NewLine();

				e.NewLine();
				e.Write("<%").NewLine().IndentIn();
				e.Write("MIRORELContext ").Write(e.CurrentContextVariable()).Write(" = null").EndStatement();
				e.Write("try {").NewLine().IndentIn();
				e.Write(e.CurrentContextVariable()).Write(" = new MIRORELContext(\"" + e.GetSetting("rtk", "") + "\")").EndStatement();
			}
			if (e.GetBoolSetting("info", true))
				rootElement.WriteCSharpCallInfo(e, l);
			if (e.GetBoolSetting("body", true))
				rootElement.WriteCSharpExecute(e, false);
			if (e.GetBoolSetting("footer", true))
			{
				e.IndentOut().Write("} catch (Exception ex) {").NewLine().IndentIn();
				e.Write("if (").Write(e.CurrentContextVariable()).Write(" != null) ").Write(e.CurrentContextVariable()).Write(".Notify(ex)").EndStatement();
				e.Write("else throw").EndStatement();
				e.IndentOut().Write("}").NewLine();
				e.IndentOut().Write("%>").NewLine();
			}
			return;
		}

		/// <summary>
		/// Same structure as EmitAspx, using Java page directives, a context built from
		/// application, request and response, and a Throwable catch that rethrows when no context
		/// exists.
		/// </summary>
		private void EmitJsp(JspCodeBuilder e, string i)
		{
			string l = new CommandDetector(i).GetName();
			if (MirorelHelpers.IsEmpty(l))
				return;
			if (e.GetBoolSetting("header", true))
			{
				e.Write("<%@ page contentType=\"text/html;charset=UTF-8\" language=\"java\" %>");
				e.Write("<%@ page import=\"evdefen.*\" %>");
				e.Write("<%").NewLine().IndentIn();
				e.Write("MIRORELContext ").Write(e.CurrentContextVariable()).Write(" = null").EndStatement();
				e.Write("try {").NewLine().IndentIn();
				e.Write(e.CurrentContextVariable()).Write(" = new MIRORELContext(application, request, response, \"" + e.GetSetting("rtk", "") + "\")").EndStatement();
			}
			if (e.GetBoolSetting("info", true))
				rootElement.WriteJavaCallInfo(e, l);
			if (e.GetBoolSetting("body", true))
				rootElement.WriteJavaExecute(e, false);
			if (e.GetBoolSetting("footer", true))
			{
				e.IndentOut().Write("} catch (Throwable ex) {").NewLine().IndentIn();
				e.Write("if (").Write(e.CurrentContextVariable()).Write(" != null) ").Write(e.CurrentContextVariable()).Write(".notify(ex)").EndStatement();
				e.Write("else throw ex").EndStatement();
				e.IndentOut().Write("}").NewLine();
				e.IndentOut().Write("%>");
			}
			return;
		}

		/// <summary>
		/// Reads with TemplateEngine.DebugMode when no transform path is set, and otherwise with
		/// the reader that takes transformPath. It then parses with the current sourceKey and no
		/// prefix or suffix.
		/// </summary>
		private void ParseFile(string e)
		{
			string i = null;
			if (MirorelHelpers.IsEmpty(transformPath))
			{
				i = MirorelHelpers.ReadFileContent(null, e, TemplateEngine.DebugMode);
			}
			else
			{
				i = MirorelHelpers.ReadFileWithEncoding(null, e, transformPath);
			}

			ParseScript(sourceKey, e, i, null, null);
		}

		/// <summary>
		/// Prints textBuffer up to its first newline and drops a carriage return just before it.
		/// For "abc\r\ndef", '\n' is found at 4, the end steps back to 3, and "abc" is printed.
		/// Without a newline, the whole buffer is printed.
		/// </summary>
		private void FlushPendingLine()
		{
			int e = textBuffer.IndexOf("\n");
			String r = null;
			if (e != -1)
			{
				if ((e > 0) && (textBuffer[e - 1] == '\r'))
				{
					e--;
				}
				r = StringHelper.Substring(textBuffer, 0, e);
			}
			else
			{
				r = textBuffer.ToString();
			}
			AddPrint(r);
		}

		/// <summary>
		/// Text is appended to the current print element while the parser's RootNode is still the
		/// node it was created under. Otherwise a new mirorel:print element is built at the
		/// parser's line number, given its operation and appended, and it becomes the new merge
		/// target. MirorelExceptions are recorded in errors rather than thrown.
		/// </summary>
		private void AddPrint(String e)
		{
			try
			{
				ElementNode i = parser.RootNode;
				if (i == null)
				{
					return;
				}
				if ((i == printParent) && (currentPrint != null))
				{
					currentPrint.AppendText(e);
					return;
				}
				ElementNode l = new ElementNode(i
							   , "http://www.melmetro.com/ns?MirorelOps/v2/"
							   , "mirorel:print"
							   , "mirorel"
							   , "print"
							   , new ObjectList3()
							   , new ObjectList3()
							   , -1
							   , -1
							   , parser
							   , parser.LineNumber);
				l.TextContent.Append(e);
				OperationFactory.CreateOperation(l);
				i.AppendChild(l);
				printParent = i;
				currentPrint = (PrintStatement)l.ScriptBuilder;
			}
			catch (MirorelException n)
			{
				errors = errors + "Code: " + n.GetErrorCode() + "\nMessage: "
					+ MailException.GetMessage(n) + "\n";
			}
		}

		/// <summary>
		/// Prints the buffered text plus e at once, then clears the buffer and marks text as
		/// pending for the next row callback.
		/// </summary>
		public void WriteTitle(String e)
		{
			if ((e == null) || (e.Length == 0))
			{
				return;
			}
			textBuffer.Append(e);
			AddPrint(textBuffer.ToString());
			pendingText = true;
			textBuffer.SetLength(0);
		}

		public void WriteHeader(String e)
		{
		}

		/// <summary>
		/// Creates the operation for the parser's RootNode and clears currentPrint, so that text
		/// after this point starts a new print element.
		/// </summary>
		public void WriteRowFlagged(String e, String i, String l, bool n)
		{
			if (pendingText)
			{
				FlushPendingLine();
			}
			textBuffer.SetLength(0);
			pendingText = false;
			ElementNode r = parser.RootNode;
			try
			{
				OperationFactory.CreateOperation(r);
				if (currentPrint != null)
				{
					currentPrint = null;
				}
			}
			catch (MirorelException z)
			{
				errors = errors + z.GetErrorCode() + " -- " + z.GetFullMessage() + " -- " + MailException.GetMessage(z) + "\n";
			}
		}

		public void WriteFooter(String e)
		{
		}

		public void WriteNumbered(int e, string i)
		{

		}

		public void WriteList(String e, String[] i)
		{
		}

		/// <summary>
		/// Only buffers the text; a later title or a row callback's flush prints it.
		/// </summary>
		public void WriteNote(String e)
		{
			textBuffer.Append(e);
		}

		/// <summary>
		/// Adds a separate print element holding "&lt;!" + e + "&gt;". It does not become the merge
		/// target for later text.
		/// </summary>
		public void WriteCaption(String e)
		{
			if ((e == null) || (e.Length == 0))
			{
				return;
			}
			ElementNode i = parser.RootNode;
			if (i == null)
			{
				return;
			}
			try
			{
				ElementNode l = new ElementNode(i
							   , "http://www.melmetro.com/ns?MirorelOps/v2/"
							   , "mirorel:print"
							   , "mirorel"
							   , "print"
							   , new ObjectList3()
							   , new ObjectList3()
							   , -1
							   , -1
							   , parser
							   , parser.LineNumber);
				l.TextContent.Append("<!" + e + ">");
				OperationFactory.CreateOperation(l);
				i.AppendChild(l);
			}
			catch (MirorelException n)
			{
				errors = errors + "Code: " + n.GetErrorCode() + "\nMessage: "
					+ MailException.GetMessage(n) + "\n";
			}
			pendingText = true;
		}

		/// <summary>
		/// Same as WriteCaption, but wraps e as "&lt;?" + e + "?&gt;".
		/// </summary>
		public void WriteSummary(String e)
		{
			if ((e == null) || (e.Length == 0))
			{
				return;
			}
			ElementNode i = parser.RootNode;
			if (i == null)
			{
				return;
			}
			try
			{
				ElementNode l = new ElementNode(i
							   , "http://www.melmetro.com/ns?MirorelOps/v2/"
							   , "mirorel:print"
							   , "mirorel"
							   , "print"
							   , new ObjectList3()
							   , new ObjectList3()
							   , -1
							   , -1
							   , parser
							   , parser.LineNumber);
				l.TextContent.Append("<?" + e + "?>");
				OperationFactory.CreateOperation(l);
				i.AppendChild(l);
			}
			catch (MirorelException n)
			{
				errors = errors + "Code: " + n.GetErrorCode() + "\nMessage: "
					+ MailException.GetMessage(n) + "\n";
			}
			pendingText = true;
		}

		public void WriteKeyValue(string e, string i)
		{

		}

		/// <summary>
		/// Flushes pending text and resets the buffer like WriteRowFlagged, but creates no
		/// operation and keeps currentPrint.
		/// </summary>
		public void WriteRowMarked(String e, String i, String l, bool n)
		{
			if (pendingText)
			{
				FlushPendingLine();
			}
			textBuffer.SetLength(0);
			pendingText = false;
		}

		public void WriteDivider(string e, string i)
		{
		}

		/// <summary>
		/// A missing file and an IOException from the existence check both become the same "does
		/// not exist" error, raised before ParseFile runs.
		/// </summary>
		public void LoadFile()
		{
			if ((fileName == null) || (fileName.Equals("")))
			{
				throw new MirorelException("mirorel:parse", "The script filename should be specified.");
			}
			string e = fileName;
			IStorage i = new FileServiceRouter(null);
			try
			{
				if (!(i.Exists(e, "")))
				{
					throw new IOException();
				}
			}
			catch (IOException)
			{
				throw new MirorelException("mirorel:parse", "The file '" + fileName + "' does not exist.");
			}
			ParseFile(fileName);
		}

		/// <summary>
		/// e becomes both sourceKey and the parser directory, and i becomes the parser file name.
		/// Optional text n is fed before l and r after it. SourceOffset and SourceLength record the
		/// line and character position reached after the wrapper and n, which is where l starts.
		/// Any failure, including the checks below, is rethrown as a mirorel:parse error prefixed
		/// with the collected errors.
		/// </summary>
		public void ParseScript(String e, String i, String l, String n, String r)
		{
			try
			{
				sourceKey = e;
				// This object is passed as both callback targets, so the parsed text reaches the
				// Write methods above.
				parser = new MarkupParser(this, this);
				parser.SetRawCache(preserveWhitespace);
				parser.SetBuildDom(true);
				if (i == null)
				{
					i = "";
				}
				parser.FileName = i;
				parser.Directory = e;

				KeywordMatcher.RegisterPrefixes(parser);
				errors = "";
				scriptText = l;
				if (wrapWithRoot)
				{
					parser.FeedChars("<mirorel:script xmlns:mirorel=\"http://www.melmetro.com/ns?MirorelOps/v2/\" xmlns:MIROREL=\"http://www.melmetro.com/ns?MirorelOps/v2/\">");
				}
				if (n != null)
				{
					parser.FeedChars(n);
				}
				parser.SourceOffset = parser.LineNumber - 1;
				parser.SourceLength = parser.CharPosition;
				parser.FeedChars(l);
				if (r != null)
				{
					parser.FeedChars(r);
				}
				if (wrapWithRoot)
				{
					parser.FeedChars("</mirorel:script>");
				}
				if (!errors.Equals(""))
				{
					throw new MirorelException("mirorel:parse", "\n" + errors);
				}
				LoadRoot();
				if (rootElement == null)
				{
					throw new MirorelException("mirorel:parse", "The MIRORELScript being parsed is not a well structured XML document.");
				}
			}
			catch (Exception z)
			{
				throw new MirorelException("mirorel:parse", "\n" + errors + "\n " + MailException.GetMessage(z));
			}
		}


		/// <summary>
		/// Takes the ScriptBuilder of the parser's root as the ScriptBlock that Filter and Emit
		/// use.
		/// </summary>
		void LoadRoot()
		{
			parser.SelectOrThrow("/");
			rootNode = parser.RootNode;
			rootElement = (ScriptBlock)rootNode.ScriptBuilder;
		}


		public string GetSourceName()
		{
			return sourceName;
		}

		public string GetOutputName()
		{
			return outputName;
		}

		public void SetPreserveWhitespace(bool e)
		{
			preserveWhitespace = e;
		}

		public string GetTransformPath()
		{
			return transformPath;
		}

		public void SetTransformPath(String e)
		{
			transformPath = e;
		}
	}
}

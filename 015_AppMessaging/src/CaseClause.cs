/*
 * Implements a case clause inside a select keyword. The constructor requires a select parent and a
 * value attribute, and takes an optional match mode of exact, glob or regex. Matches tests a value
 * against the evaluated case value; when the value is literal, the regex is compiled once. Append
 * runs the clause's children, and EmitCase generates an if block for the select keyword's
 * generated code.
 */
using System.Text.RegularExpressions;
using System;
namespace App.Messaging
{
	internal sealed class CaseClause : IScriptBuilder
	{
		private string keywordName;
		private Regex pattern;
		private FormatString valueParam;
		private int matchMode;
		private ElementNode node;
		internal static KeywordMatcher CaseDescriptor = new KeywordMatcher("case", "mirorel:case", "api:case", new string[] {  });
		/// <summary>
		/// The parent must be a select element, otherwise construction fails. Attribute names and
		/// match values are compared case-sensitively, match defaults to exact, and value is
		/// required.
		/// </summary>
		public CaseClause(ElementNode element)
		{
			node = element;
			this.keywordName = CaseDescriptor.GetNodeName(element);
			matchMode = 0;
			OperationFactory.CreateOperation(node.GetParent());
			if (!SelectKeyWordElement.SelectDescriptor.Matches(node.GetParent().GetName()))
			{
				throw new ScriptException(ToText(), ToText() + " cannot be within " + node.GetParent().GetFullName() + ".", node);
			}
			IReadable attributes = node.AttributeList.Iterator();
			while (attributes.HasValue())
			{
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string attrName = attribute.GetName();
				string attrValue = attribute.GetValue();
				if (attrName.Equals("value"))
				{
					valueParam = new FormatString(attrValue, node);
				}
				else
				{
					if (attrName.Equals("match"))
					{
						if (attrValue.Equals("exact"))
						{
							matchMode = 0;
						}
						else
						{
							if (attrValue.Equals("glob"))
							{
								matchMode = 1;
							}
							else
							{
								if (attrValue.Equals("regex"))
								{
									matchMode = 2;
								}
								else
								{
									throw new ScriptException(ToText(), "The attribute match can only take the values exact, glob and regex.", node);
								}
							}
						}
					}
					else
					{
						throw new ScriptException(ToText(), "Unknown attribute " + attrName + ".", node);
					}
				}
			}
			if (valueParam == null)
			{
				throw new ScriptException(ToText(), "Attribute value must be specified.", node);
			}
			this.CompilePattern();
		}
		/// <summary>
		/// The regex is compiled up front only for match regex with a literal value; values with
		/// formatters are compiled on each call in Matches.
		/// </summary>
		private void CompilePattern()
		{
			if (matchMode == 2 && !valueParam.HasFormatters())
			{
				try
				{
					pattern = new Regex(valueParam.Evaluate(null));
				}
				catch (MirorelException ex)
				{
					throw new ScriptException(ToText(), ex.GetMessage(), node);
				}
			}
		}
		/// <summary>
		/// Runs the case body's children in order; whether this case is chosen is decided outside,
		/// through Matches.
		/// </summary>
		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(node.StartLine);
			IReadable children = node.GetChildren().Iterator();
			while (children.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
				if (child != null)
				{
					child.Append(context);
				}
			}
		}
		/// <summary>
		/// Mode 0 compares exact text, mode 1 uses wildcard matching, and mode 2 runs a regex
		/// search anywhere in the value, so pattern "ab" matches "xaby". Unknown modes never match.
		/// </summary>
		public bool Matches(string value, RequestContext context)
		{
			switch (matchMode)
			{
			case 0:
				if (value.Equals(valueParam.Evaluate(context)))
				{
					return true;
				}
				return false;
			case 1:
				return WildcardMatcher.Match(value, valueParam.Evaluate(context));
			case 2:
				if (valueParam.HasFormatters() || pattern == null)
				{
					pattern = new Regex(valueParam.Evaluate(context));
				}
				return pattern.Match(value).Success;
			default:
				return false;
			}
		}
		public string ToText()
		{
			return this.keywordName;
		}
		public CaseClause(string name, int mode, string value)
		{
			this.keywordName = name;
			matchMode = mode;
			if (value != null)
			{
				valueParam = new FormatString(value, null);
			}
			this.CompilePattern();
		}
		public void AppendClause(CodeBuilder writer)
		{
			if (writer is DefaultCodeBuilder)
			{
				AppendDefault((DefaultCodeBuilder)writer);
				return;
			}
			writer.ThrowUnsupported(ToText());
		}
		/// <summary>
		/// Direct compilation is refused; cases are generated by the select keyword through
		/// EmitCase.
		/// </summary>
		private void AppendDefault(DefaultCodeBuilder writer)
		{
			throw new MirorelException(KeywordMatcher.Qualify(ToText(), "compile"), "MIRORELCaseKeyWord only should be compiled via MIRORELSelectKeyWord.");
		}
		public void EmitCase(CodeBuilder writer, string valueExpression, string matchedVariable)
		{
			if (writer is DefaultCodeBuilder)
			{
				EmitDefaultCase((DefaultCodeBuilder)writer, valueExpression, matchedVariable);
				return;
			}
			writer.ThrowUnsupported(ToText());
		}
		/// <summary>
		/// Generates an if that builds a case keyword with the same mode and value and tests the
		/// select value against it. The body runs the children's generated code and sets the
		/// matched variable when one is given.
		/// </summary>
		private void EmitDefaultCase(DefaultCodeBuilder writer, string valueExpression, string matchedVariable)
		{
			writer.Comment(ToText()).NewLine();
			writer.Write("if (");
			writer.WriteConstructorCall("MIRORELCaseKeyWord", new object[] { ToText(), matchMode, valueParam }).WriteFormat(".matches({0}, {1})) ", new string[] {valueExpression, writer.CurrentContextVariable()}).Write("{").NewLine().IndentIn();
			IReadable children = node.GetChildren().Iterator();
			while (children.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
				if (child != null)
				{
					child.AppendClause(writer);
				}
			}
			if (matchedVariable != null)
			{
				writer.WriteFormat("{0} = true", new string[] {matchedVariable}).EndStatement();
			}
			writer.IndentOut().Write("}").NewLine();
		}
	}
}

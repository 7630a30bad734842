/*
 * Holds a column resolver that returns null for every call, the exception raised when break is
 * misused, and the break keyword statement. A break statement accepts no attributes. Running it
 * directly always throws BreakMisuseException. Its generated code instead throws a
 * MIRORELBreakException, preceded by the source element as a comment when a node is known.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	internal sealed class NullContextFactory : IColumnResolver
	{
		public DataRecord Resolve(RequestContext context, IStringAccessor accessor)
		{
			return null;
		}
	}

	internal sealed class BreakMisuseException : ScriptException
	{
		public BreakMisuseException(ElementNode node) : base("mirorel:break", "mirorel:break can only be used within a loop or call.", node)
		{
		}
	}

	internal sealed class BreakStatement : IScriptBuilder
	{
		internal static KeywordMatcher BreakDefinition = new KeywordMatcher("break", "mirorel:break", "api:break");

		private string name;

		private ElementNode node;

		public BreakStatement(ElementNode element)
		{
			this.node = element;
			name = BreakDefinition.GetNodeName(element);
			// Any attribute on break is rejected when the element is parsed, not when it runs.
			if (element.Attributes != null && element.Attributes.Count() != 0)
			{
				throw new ScriptException(ToText(), ToText() + " should not have any attributes.", this.node);
			}
		}

		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetLineNumber(this.node.Line);
			// An interpreted break always fails here, and the line set just above makes the error
			// point at the element.
			throw new BreakMisuseException(this.node);
		}

		public string ToText()
		{
			return name;
		}

		public void AppendClause(CodeBuilder builder)
		{
			if (builder is DefaultCodeBuilder)
			{
				WriteCode((DefaultCodeBuilder)builder);
			}
			else
			{
				builder.ThrowUnsupported(ToText());
			}
		}

		private void WriteCode(DefaultCodeBuilder builder)
		{
			if (this.node != null)
			{
				// When a node is known, the source element is written as a comment before the
				// generated throw.
				builder.CommentFormatted(this.node).NewLine();
			}
			builder.Write("throw new MIRORELBreakException(null)").EndStatement();
		}
	}
}

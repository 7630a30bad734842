/*
 * Implements a continue element, which may have no attributes. When interpreted it throws a
 * BreakException carrying its node, and in generated code it emits a throw of
 * MIRORELContinueException.
 */
using System;

namespace App.Messaging
{
	internal sealed class ContinueElement : IScriptBuilder
	{
		public ContinueElement(ElementNode node)
		{
			this.node = node;
			this.tagName = ContinueElement.Definition.GetNodeName(node);
			bool flag = node.AttributeList != null && node.AttributeList.Size() != 0;
			if (flag)
			{
				throw new ScriptException(this.ToText(), this.ToText() + " should not have any attributes.", this.node);
			}
		}

		/// <summary>
		/// Reports the element's start line through SetStatusCode before throwing, so the error
		/// points at this element.
		/// </summary>
		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(this.node.StartLine);
			throw new BreakException(this.node);
		}

		public string ToText()
		{
			return this.tagName;
		}

		public void AppendClause(CodeBuilder pem)
		{
			bool flag = pem is DefaultCodeBuilder;
			if (flag)
			{
				this.WriteContinue((DefaultCodeBuilder)pem);
			}
			else
			{
				pem.ThrowUnsupported(this.ToText());
			}
		}

		private void WriteContinue(DefaultCodeBuilder builder)
		{
			bool flag = this.node != null;
			if (flag)
			{
				builder.CommentFormatted(this.node).NewLine();
			}
			builder.Write("throw new MIRORELContinueException(null)").EndStatement();
		}

		internal static KeywordMatcher Definition = new KeywordMatcher("continue", "mirorel:continue", "api:continue", Array.Empty<string>());

		private string tagName;

		private ElementNode node;
	}
}

/*
 * Represents an else element in a parsed script. The constructor first makes the parent element
 * build its operation. It then rejects the element unless the parent's builder is a
 * ConditionalNode, MatchElement, CallOperation or PageOperation, and it also rejects any
 * attributes. Append runs each child's builder in document order, and AppendClause does the same
 * for code generation, but only with a DefaultCodeBuilder.
 */
using System;               // Exception

using System.Collections;   // Queue

using System.IO;            // TextWriter

namespace App.Messaging
{
	internal sealed class ElseBlock : IScriptBuilder
	{

		internal static KeywordMatcher ElseDefinition = new KeywordMatcher("else", "mirorel:else", "api:else", System.Array.Empty<string>());
		private string tagName = null;
		private ElementNode node;

		public ElseBlock(ElementNode element)
		{
			node = element;
			tagName = ElseDefinition.GetNodeName(element);
			// This runs before the check below reads the parent's ScriptBuilder.
			OperationFactory.CreateOperation(node.GetParent());
			if (!(node.GetParent().ScriptBuilder is ConditionalNode) && !(node.GetParent().ScriptBuilder is MatchElement) && !(node.GetParent().ScriptBuilder is CallOperation) && !(node.GetParent().ScriptBuilder is PageOperation))
			{
				throw new ScriptException(ToText(), ToText() + " can not be used here.", node);
			}

			if (element.AttributeList != null && element.AttributeList.Size() != 0)
			{
				throw new ScriptException(ToText(), ToText() + " should not have any attributes.", node);
			}
		}
		public void Append(RequestContext context)
		{
			// The context records this block's start line before any child runs.
			context.NotifyObserver();
			context.SetLineNumber(this.node.StartLine);
			IReadable children = node.GetChildren().Iterator();
			while (children.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)(((ElementNode)(children.GetValueObject())).ScriptBuilder);
				// Children whose element has no builder are skipped.
				if (child != null)
				{
					child.Append(context);
				}
			}
		}
		public string ToText()
		{
			return this.tagName;
		}
		public void AppendClause(CodeBuilder builder)
		{
			if (builder is DefaultCodeBuilder)
			{
				WriteBlock((DefaultCodeBuilder)builder);
				return;
			}

			builder.ThrowUnsupported(this.ToText());
		}
		private void WriteBlock(DefaultCodeBuilder builder)
		{
			// The generated code opens with a comment holding the tag name, followed by each
			// child's clause.
			builder.Comment(this.ToText()).NewLine();
			IReadable children = node.GetChildren().Iterator();
			while (children.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)(((ElementNode)(children.GetValueObject())).ScriptBuilder);
				if (child != null)
				{
					child.AppendClause(builder);
				}
			}
		}
	}
}

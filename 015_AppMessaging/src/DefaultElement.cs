/*
 * Implements a default branch, which is valid only as a child of a select element. Interpreting it
 * runs each child builder in order. Code generation writes a comment with the tag name, followed
 * by each child's code. The parent check happens in the constructor, so a misplaced element fails
 * as soon as it is built.
 */
using System;

namespace App.Messaging
{
	internal sealed class DefaultElement : IScriptBuilder
	{
		public DefaultElement(ElementNode node)
		{
			this.node = node;
			this.tagName = DefaultElement.Definition.GetNodeName(node);
			OperationFactory.CreateOperation(this.node.GetParent());
			bool flag = !SelectKeyWordElement.SelectDescriptor.Matches(this.node.GetParent().GetName());
			if (flag)
			{
				throw new ScriptException(this.ToText(), this.ToText() + " cannot be a child of " + this.node.GetParent().GetFullName() + ".", this.node);
			}
		}

		/// <summary>
		/// No condition is tested here, and children without a script builder are skipped.
		/// </summary>
		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetLineNumber(this.node.StartLine);
			IReadable reader = this.node.GetChildren().Iterator();
			while (reader.HasValue())
			{
				IScriptBuilder builder = (IScriptBuilder)((ElementNode)reader.GetValueObject()).ScriptBuilder;
				bool flag = builder != null;
				if (flag)
				{
					builder.Append(context);
				}
			}
		}

		public string ToText()
		{
			return this.tagName;
		}

		public void AppendClause(CodeBuilder pemInt)
		{
			bool flag = pemInt is DefaultCodeBuilder;
			if (flag)
			{
				this.WriteDefault((DefaultCodeBuilder)pemInt);
			}
			else
			{
				pemInt.ThrowUnsupported(this.ToText());
			}
		}

		private void WriteDefault(DefaultCodeBuilder builder)
		{
			builder.Comment(this.ToText()).NewLine();
			IReadable reader = this.node.GetChildren().Iterator();
			while (reader.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)((ElementNode)reader.GetValueObject()).ScriptBuilder;
				bool flag = child != null;
				if (flag)
				{
					child.AppendClause(builder);
				}
			}
		}

		internal static KeywordMatcher Definition = new KeywordMatcher("default", "mirorel:default", "api:default", Array.Empty<string>());

		private string tagName;

		private ElementNode node;
	}
}

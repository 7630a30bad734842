/*
 * First element that runs its children in order, or writes their code after a comment. It is
 * accepted only under an element whose ScriptBuilder is a CallOperation or an ItemEnumerator. It
 * must have no attributes.
 */
namespace App.Messaging
{
	internal sealed class FirstBlock : IScriptBuilder
	{
		private string keywordName;
		private ElementNode node = null;
		public FirstBlock(ElementNode e)
		{
			node = e;
			keywordName = FirstDefinition.GetNodeName(e);
			// Runs before the type check below, which reads the parent's ScriptBuilder.
			OperationFactory.CreateOperation(node.GetParent());
			if ((!(node.GetParent().ScriptBuilder is CallOperation)) && (!(node.GetParent().ScriptBuilder is ItemEnumerator)))
			{
				throw new ScriptException(ToText(), ToText() + " can only be within " + KeywordMatcher.Qualify(ToText(), "call") + " or " + KeywordMatcher.Qualify(ToText(), "enum") + ".", node);
			}
			// A null attribute list counts as having no attributes.
			if ((e.AttributeList != null) && (e.AttributeList.Size() != 0))
			{
				throw new ScriptException(ToText(), ToText() + " should not have any attributes.", node);
			}
		}

		public void Append(RequestContext e)
		{
			e.NotifyObserver();
			e.SetLineNumber(node.StartLine);
			IReadable i = node.GetChildren().Iterator();
			while (i.HasValue())
			{
				IScriptBuilder g = (IScriptBuilder)((ElementNode)i.GetValueObject()).ScriptBuilder;
				if (g != null)
				{
					g.Append(e);
				}
			}
		}

		public string ToText()
		{
			return keywordName;
		}

		public void AppendClause(CodeBuilder e)
		{
			if (e is DefaultCodeBuilder)
			{
				AppendChildren((DefaultCodeBuilder)e);
				return;
			}
			e.ThrowUnsupported(ToText());
		}

		private void AppendChildren(DefaultCodeBuilder e)
		{
			// The comment is the keyword name; no braces are written around the children.
			e.Comment(ToText()).NewLine();
			IReadable i = node.GetChildren().Iterator();
			while (i.HasValue())
			{
				IScriptBuilder g = (IScriptBuilder)((ElementNode)i.GetValueObject()).ScriptBuilder;
				if (g != null)
				{
					g.AppendClause(e);
				}
			}
		}

		internal static KeywordMatcher FirstDefinition = new KeywordMatcher("first", "mirorel:first", "api:first", new string[] { });
	}
}

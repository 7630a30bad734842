/*
 * Finally element. At run time it only runs its children in order; when generating code it writes
 * their code after a comment. Its constructor first creates the parent's operation. It then
 * accepts only a parent whose name matches the call, try, render or script keywords.
 */
namespace App.Messaging
{
	internal sealed class FinallyBlock : IScriptBuilder
	{
		private string keywordName;
		private ElementNode node = null;
		
		public FinallyBlock(ElementNode e)
		{
			node = e;
			keywordName = FinallyDefinition.GetNodeName(e);
			OperationFactory.CreateOperation(node.GetParent());
			if ((!(CallOperation.CallDescriptor.Matches(node.GetParent().GetName()))) && (!(TryStatement.Descriptor.Matches(node.GetParent().GetName()))) && (!(RenderKeyword.Definition.Matches(node.GetParent().GetName()))) && (!(ScriptBlock.ScriptTerms.Matches(node.GetParent().GetName()))))
			{
				throw new ScriptException(ToText(), ToText() + " is not allowed as a child of " + node.GetParent().GetFullName() + ".", node);
			}
		}

		public void Append(RequestContext e)
		{
			e.NotifyObserver();
			// The start line is reported before any child runs.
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

		/// <summary>
		/// Only DefaultCodeBuilder is supported. No braces are added, so the children's code lands
		/// directly in the enclosing block.
		/// </summary>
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

		internal static KeywordMatcher FinallyDefinition = new KeywordMatcher("finally", "mirorel:finally", "api:finally", new string[] { });
	}
}

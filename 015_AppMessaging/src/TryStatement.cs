namespace App.Messaging
{
	/// <summary>
	/// mirorel:try: runs its body; an error is handed to its catch blocks in order until one takes
	/// it, and the finally block runs in every case. An error no catch block takes is raised again.
	/// </summary>
	internal sealed class TryStatement : IScriptBuilder, IExpressionWriter
	{
		internal static KeywordMatcher Descriptor = new KeywordMatcher("try", "mirorel:try", "api:try");

		private readonly ElementNode node;
		private readonly string tagName;
		private readonly ObjectList3 catchBlocks = new ObjectList3();
		private FinallyBlock finallyBlock;

		public TryStatement(ElementNode element)
		{
			node = element;
			tagName = Descriptor.GetNodeName(element);
		}

		/// <summary>Catch and finally children are taken out of the body.</summary>
		public void WriteExpression(ElementNode child)
		{
			if (child.ScriptBuilder is CatchBlock)
			{
				node.RemoveChild(child);
				catchBlocks.Add(child.ScriptBuilder);
			}
			else if (child.ScriptBuilder is FinallyBlock)
			{
				if (finallyBlock != null)
					throw new ScriptException(ToText(), KeywordMatcher.Qualify(ToText(), "finally") + " can not be repeated within a " + ToText() + " section.", node);
				node.RemoveChild(child);
				finallyBlock = (FinallyBlock)child.ScriptBuilder;
			}
		}

		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(node.StartLine);
			try
			{
				IReadable children = node.GetChildren().Iterator();
				while (children.HasValue())
				{
					IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
					if (child != null)
						child.Append(context);
				}
			}
			catch (BreakException)
			{
				throw;
			}
			catch (MirorelException error)
			{
				bool caught = false;
				for (int index = 0; index < catchBlocks.Size() && !caught; index++)
				{
					CatchBlock handler = (CatchBlock)catchBlocks.Get(index);
					handler.SetPendingException(error);
					handler.Append(context);
					caught = handler.HasCaughtException();
				}
				if (!caught)
					throw;
			}
			finally
			{
				if (finallyBlock != null)
					finallyBlock.Append(context);
			}
		}

		public string ToText()
		{
			return tagName;
		}

		public void AppendClause(CodeBuilder builder)
		{
			if (!(builder is DefaultCodeBuilder))
			{
				builder.ThrowUnsupported(ToText());
				return;
			}
			builder.CommentFormatted(node).NewLine();
			builder.Write("try {").NewLine().IndentIn();
			IReadable children = node.GetChildren().Iterator();
			while (children.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
				if (child != null)
					child.AppendClause(builder);
			}
			builder.IndentOut().Write("} catch (MIRORELException ").Write(builder.NewVariableName("exr")).Write(") {").NewLine().IndentIn();
			builder.Write("boolean ").Write(builder.NewVariableName("caughtEx")).Write(" = false").EndStatement();
			for (int index = 0; index < catchBlocks.Size(); index++)
				((CatchBlock)catchBlocks.Get(index)).AppendClause(builder);
			builder.Write("if(!").Write(builder.ResolveVariable("caughtEx")).Write(") throw ").Write(builder.ResolveVariable("exr")).EndStatement();
			builder.ReleaseVariable("caughtEx");
			builder.ReleaseVariable("exr");
			builder.IndentOut().Write("}");
			if (finallyBlock != null)
			{
				builder.Write(" finally {").NewLine().IndentIn();
				finallyBlock.AppendClause(builder);
				builder.IndentOut().Write("}");
			}
			builder.NewLine();
		}
	}
}

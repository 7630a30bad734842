/*
 * Implements a catch element of the script, either running it directly against a RequestContext or
 * emitting equivalent C# through a DefaultCodeBuilder. SetPendingException must supply the
 * exception before Append does anything. TryHandleException then matches the error code against
 * the block's code filter, fills a reusable error record and pushes it as the current input. The
 * children run next, and CleanupCatch pops and empties the record. The generated code follows the
 * same order through MIRORELCatchKeyWord.Exec and Cleanup.
 */
using System;

namespace App.Messaging
{
	internal sealed class CatchBlock : IScriptBuilder
	{
		/// <summary>
		/// The element is accepted only under call, try, render or script elements, matched by the
		/// parent's name. Only a code attribute is allowed, and without one the filter is "*".
		/// </summary>
		public CatchBlock(ElementNode node)
		{
			this.node = node;
			this.tagName = CatchBlock.Definition.GetNodeName(node);
			this.caught = false;
			OperationFactory.CreateOperation(this.node.GetParent());
			if (CallOperation.CallDescriptor.Matches(this.node.GetParent().GetName()) || TryStatement.Descriptor.Matches(this.node.GetParent().GetName()) || RenderKeyword.Definition.Matches(this.node.GetParent().GetName()) || ScriptBlock.ScriptTerms.Matches(this.node.GetParent().GetName()))
			{
				int num = 0;
				this.codeFormat = new FormatString("*", this.node);
				IReadable reader = this.node.AttributeList.Iterator();
				while (reader.HasValue())
				{
					AttributeNode attribute = (AttributeNode)reader.GetValueObject();
					string text = attribute.GetName();
					string text2 = attribute.GetValue();
					if (text.Equals("code"))
					{
						this.codeFormat = new FormatString(text2, this.node);
					}
					else
					{
						throw new ScriptException(this.ToText(), "Unknown attribute " + text + ".", this.node);
					}
					num++;
				}
				return;
			}
			throw new ScriptException(this.ToText(), this.ToText() + " is not allowed as a child of " + this.node.GetParent().GetFullName() + ".", this.node);
		}

		public bool HasCaughtException()
		{
			return this.caught;
		}

		/// <summary>
		/// Children run only when the pending exception matched. The finally block pops the error
		/// record even if a child throws.
		/// </summary>
		public void Append(RequestContext context)
		{
			context.NotifyObserver();
			context.SetStatusCode(this.node.StartLine);
			bool flag = this.pendingException != null;
			if (flag)
			{
				this.caught = CatchBlock.TryHandleException(this, this.pendingException, context);
				bool flag2 = this.caught;
				if (flag2)
				{
					try
					{
						IReadable reader = this.node.GetChildren().Iterator();
						while (reader.HasValue())
						{
							IScriptBuilder builder = (IScriptBuilder)((ElementNode)reader.GetValueObject()).ScriptBuilder;
							bool flag3 = builder != null;
							if (flag3)
							{
								builder.Append(context);
							}
						}
					}
					finally
					{
						CatchBlock.CleanupCatch(this, context);
					}
				}
			}
		}

		/// <summary>
		/// The filter text is evaluated on first use and cached, and it is re-evaluated on every
		/// call only when it contains formatters. On a match, the message, code, full message and a
		/// stack trace are written to the error record. The stack trace appends each inner
		/// exception's message and trace in turn. The record is linked to the current input and
		/// pushed as the new input, so children read _message, _code and the other fields. A true
		/// result obliges the caller to call CleanupCatch.
		/// </summary>
		public static bool TryHandleException(CatchBlock block, MirorelException objex, RequestContext context)
		{
			bool flag = objex == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = block.codeFormat.HasFormatters() || block.codeFilter == null;
				if (flag2)
				{
					block.codeFilter = block.codeFormat.Evaluate(context);
				}
				bool flag3 = MirorelHelpers.ContainsIgnoreCase(objex.GetErrorCode(), block.codeFilter);
				if (flag3)
				{
					string text = objex.GetMessage();
					string text2 = MirorelHelpers.GetStackTrace(objex);
					Exception innerException = objex;
					while (innerException.InnerException != null)
					{
						innerException = innerException.InnerException;
						text2 += Environment.NewLine;
						text2 = text2 + "InnerException: " + innerException.Message + Environment.NewLine;
						text2 += MirorelHelpers.GetStackTrace(innerException);
					}
					DataRecord record = context.PeekInput();
					// The error record is created once per block, under a unique name built from
					// "_error", and reused by later catches.
					bool flag4 = block.errorRecord == null || block.errorName == null;
					if (flag4)
					{
						block.errorName = context.UniqueName("_error");
						block.errorRecord = context.EnsureItem(block.errorName);
					}
					block.errorRecord.WriteAttr("_description", text);
					block.errorRecord.WriteAttr("_message", text);
					block.errorRecord.WriteAttr("_code", objex.GetErrorCode());
					block.errorRecord.WriteAttr("_details", objex.GetFullMessage());
					block.errorRecord.WriteAttr("_stacktrace", text2);
					block.errorRecord.LinkTo(record);
					context.PushInput(block.errorRecord);
					result = true;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Pops the pushed error record and empties its attributes and links, so the next catch
		/// starts from a blank record.
		/// </summary>
		public static void CleanupCatch(CatchBlock block, RequestContext context)
		{
			context.PopInput();
			block.errorRecord.ClearAttr(null);
			block.errorRecord.ClearLinks();
		}

		/// <summary>
		/// Resets caught, so HasCaughtException reflects only the exception given here.
		/// </summary>
		public void SetPendingException(MirorelException objex)
		{
			this.caught = false;
			this.pendingException = objex;
		}

		public string ToText()
		{
			return this.tagName;
		}

		public CatchBlock(string custTagName, string codeExpr)
		{
			this.tagName = custTagName;
			bool flag = codeExpr != null;
			if (flag)
			{
				this.codeFormat = new FormatString(codeExpr, null);
			}
		}

		public void AppendClause(CodeBuilder pemInt)
		{
			bool flag = pemInt is DefaultCodeBuilder;
			if (flag)
			{
				this.WriteCatch((DefaultCodeBuilder)pemInt);
			}
			else
			{
				pemInt.ThrowUnsupported(this.ToText());
			}
		}

		/// <summary>
		/// The emitted test checks caughtEx first, so after one catch in the generated code handles
		/// the exception, later catch blocks are skipped. The child code sits inside try/finally so
		/// that Cleanup always pops the error record.
		/// </summary>
		private void WriteCatch(DefaultCodeBuilder builder)
		{
			bool flag = this.node != null;
			if (flag)
			{
				builder.CommentFormatted(this.node).NewLine();
			}
			string text = builder.DeclareVariable("MIRORELCatchKeyWord", new object[]
			{
				this.ToText(),
				this.codeFormat
			});
			builder.EndStatement();
			builder.WriteFormat("if (!" + builder.ResolveVariable("caughtEx") + " && MIRORELCatchKeyWord.Exec({0}, {1}, {2})) ", new string[]
			{
				text,
				builder.ResolveVariable("exr"),
				builder.CurrentContextVariable()
			}).Write("{").NewLine().IndentIn();
			builder.Write(builder.ResolveVariable("caughtEx")).Write(" = true").EndStatement();
			builder.Write("try {").NewLine().IndentIn();
			IReadable reader = this.node.GetChildren().Iterator();
			while (reader.HasValue())
			{
				IScriptBuilder child = (IScriptBuilder)((ElementNode)reader.GetValueObject()).ScriptBuilder;
				bool flag2 = child != null;
				if (flag2)
				{
					child.AppendClause(builder);
				}
			}
			builder.IndentOut().Write("} finally {").NewLine().IndentIn();
			builder.WriteFormat("MIRORELCatchKeyWord.Cleanup({0}, {1})", new string[]
			{
				text,
				builder.CurrentContextVariable()
			}).EndStatement();
			builder.IndentOut().Write("}").NewLine();
			builder.IndentOut().Write("}").NewLine();
		}

		internal static KeywordMatcher Definition = new KeywordMatcher("catch", "mirorel:catch", "api:catch", Array.Empty<string>());

		private const string ErrorItemName = "_error";

		private string tagName;

		private FormatString codeFormat;

		private bool caught;

		private string codeFilter;

		private DataRecord errorRecord;

		private string errorName;

		private MirorelException pendingException;

		private ElementNode node;
	}
}

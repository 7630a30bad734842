/*
 * Turns a query tree node into a handler that runs the node's child targets and writes a text form
 * of the query. The constructor builds the query text with the shared DefaultContext and rejects
 * nodes that carry values. BindChannel takes child nodes tagged as StatementRunner or
 * StatementValidator out of the tree and keeps them. SetSession runs the remaining children,
 * passes failures to the stored runners, then runs the validator. SetContext writes the text form
 * only to a QueryFormatter.
 */
namespace DataAccess
{
	using MelmeTro;
	using MelmeTro.core.j2cs;
	using System;

	internal sealed class SessionHandler : IResultTarget, IChannelBinder
	{
		/// <summary>
		/// Shared by every instance and set up once in the static constructor, which the language
		/// runs before any constructor reads it here.
		/// </summary>
		internal static ConnectionOptions DefaultContext;

		private string resultText;

		/// <summary>
		/// Holds StatementRunner objects in the order BindChannel received them; HandleError and
		/// WriteQuery both walk them in that order.
		/// </summary>
		private JavaVector statements;

		private TreeNode node;

		/// <summary>
		/// Holds at most one validator, because BindChannel only stores one while Payload is still
		/// null.
		/// </summary>
		private TDS.Core.TDS_MARSHeader.HeaderHolder validatorHolder;

		public SessionHandler(TreeNode queryInfo)
			: base()
		{
			resultText = null;
			validatorHolder.Payload = null;
			node = queryInfo;
			resultText = DefaultContext.BuildQueryText(queryInfo);
			statements = new JavaVector();
			// A null or empty values collection passes; any element at all makes construction
			// throw.
			if (queryInfo.values != null && queryInfo.values.Size() != 0)
			{
				throw new QueryException(GetResultText(), QueryPreparationStatement.ConcatenateValues<string, string>(GetResultText(), "Except not supported", 181, 163), node);
			}
		}

		public void SetSession(FeedContext visitor)
		{
			visitor.SetLevel(node.kind);
			// NotifyEnd is in the outer finally, so it follows NotifyStart even when a child or
			// the validator fails.
			visitor.NotifyStart(this);
			try
			{
				try
				{
					try
					{
						// Only children that BindChannel did not remove are visited here, and
						// nodes with a null tag are skipped.
						JavaVector javaVector = (JavaVector)node.GetCacheList();
						JavaEnumeration javaEnumeration = javaVector.Elements();
						while (javaEnumeration.HasMoreElements())
						{
							TreeNode obj = (TreeNode)javaEnumeration.NextElement();
							IResultTarget target = (IResultTarget)obj.tag;
							if (target != null)
							{
								target.SetSession(visitor);
							}
						}
					}
					catch (MIRORELException ex)
					{
						HandleError(ex, visitor);
					}
					catch (Exception ex)
					{
						// Exceptions of any other type are wrapped in a MIRORELException so
						// HandleError can pass them to the runners.
						HandleError(new MIRORELException(StringResolver.DecodeString(7L, null, 994170075, 2), ProtocolException.FormatException(ex)), visitor);
					}
				}
				finally
				{
					// The validator runs after the children whether they succeeded, were recovered
					// by a runner, or failed.
					if (validatorHolder.Payload != null)
					{
						validatorHolder.Payload.SetSession(visitor);
					}
				}
			}
			catch (MIRORELException ex)
			{
				// Only MIRORELException failures are reported to the visitor before being
				// rethrown; other exception types skip NotifyError.
				visitor.NotifyError(this, ex);
				throw;
			}
			finally
			{
				visitor.NotifyEnd(this);
			}
		}

		private void HandleError(MIRORELException ex, FeedContext visitor)
		{
			// Each runner is given the exception and run in turn until one reports success. With
			// three runners where the second succeeds, only the first two run. With no runners,
			// flag stays false and the exception is thrown.
			bool flag = false;
			for (int num = 0; num < statements.Size(); num++)
			{
				StatementRunner runner = (StatementRunner)statements.ElementAt(num);
				runner.SetException(ex);
				runner.SetSession(visitor);
				flag = runner.HasSucceeded();
				if (flag)
				{
					break;
				}
			}
			if (!flag)
			{
				throw ex;
			}
		}

		public void BindChannel(TreeNode query)
		{
			// A runner's node leaves the tree, so SetSession's child walk never calls it directly;
			// it only runs from HandleError.
			if (query.tag is StatementRunner)
			{
				node.RemoveNode(query);
				statements.AddElement(query.tag);
				return;
			}
			if (query.tag is StatementValidator && validatorHolder.Payload == null)
			{
				validatorHolder.Payload = (StatementValidator)query.tag;
				node.RemoveNode(query);
				return;
			}
			// Any other tag, including a second validator, is rejected with a QueryException.
			throw new QueryException(ConnectionOptions.BuildPath(GetResultText(), ReturnValueCommand.DecodeTableEntry(1079494056, 1, 5, 13L)), EvdeFen.Functions.MINUTE.Concatenate<string, string, string, string>(ConnectionOptions.BuildPath(GetResultText(), MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0097', 278986397)), MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u000B', 278986398), ConnectionOptions.BuildPath(GetResultText(), ReturnValueCommand.DecodeTableEntry(1079494059, 5, 6, 3L)), ResponseParser.DecodeStringFromTable(6, 851948752, '9'), 'ǰ', 'Ǭ'), node);
		}

		public string GetResultText()
		{
			string result = resultText;
			return result;
		}

		public void SetContext(BufferedWriter visitor)
		{
			// Writers that are not a QueryFormatter receive Fail with the query text and get no
			// output.
			if (visitor is QueryFormatter)
			{
				WriteQuery((QueryFormatter)visitor);
				return;
			}
			visitor.Fail(GetResultText());
		}

		private void WriteQuery(QueryFormatter contex)
		{
			contex.AppendQuoted(GetResultText()).AppendNewLine();
			contex.Append2("types").AppendNewLine().EndBlock();
			// The same child list walked by SetSession is written here, so removed runner and
			// validator nodes are not written twice.
			JavaVector javaVector = (JavaVector)node.GetCacheList();
			JavaEnumeration javaEnumeration = javaVector.Elements();
			while (javaEnumeration.HasMoreElements())
			{
				TreeNode obj = (TreeNode)javaEnumeration.NextElement();
				IResultTarget target = (IResultTarget)obj.tag;
				if (target != null)
				{
					target.SetContext(contex);
				}
			}
			contex.TrimTrailing().Append2(MelmeTro.Formatters.toitalic.DecodeString(991536898, ',', 1)).AppendNewLine().EndBlock();
			string cursor = contex.Enter(ResponseParser.DecodeStringFromTable(3, 851948891, '\u0018'));
			contex.Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(ChannelRouter2), 2, 1094126025), cursor, ReturnValueCommand.DecodeTableEntry(1079497073, 21, 4, 8L), 'ā', 363)).BeginLine();
			contex.Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(0L, null, 994170070, 4), cursor, ReturnValueCommand.DecodeTableEntry(1079388290, 31, 5, 4L), 'ϛ', 945)).BeginLine();
			contex.Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(1, 1116042369, 8), cursor, MelmeTro.Formatters.toitalic.DecodeString(991536943, '\u0082', 2), 'Ĩ', 322)).BeginLine().AppendNewLine();
			contex.Append2(StringResolver.DecodeString(3L, null, 994171106, 5)).Append2(contex.Enter(DaemonDataSourceFactory.ResolveName('¼', 6, 1485124391, typeof(ResultListBase)))).Append2(ReturnValueCommand.DecodeTableEntry(1079500115, 24, 4, 8L)).BeginLine();
			if (statements.Size() > 0)
			{
				// Runners are written after the children and in binding order.
				for (int i = 0; i < statements.Size(); i++)
				{
					StatementRunner runner = (StatementRunner)statements.ElementAt(i);
					runner.SetContext(contex);
				}
			}
			contex.Append2("types").Append2(contex.ResolveName("Cursor")).Append2("types").Append2(contex.ResolveName("CursorConcurrency")).BeginLine();
			// These two Leave calls follow the two Enter calls made above.
			contex.Leave(DaemonDataSourceFactory.ResolveName('\r', 5, 1485124388, typeof(MelmeTro.Formatters.ischild)));
			contex.Leave(ResponseParser.DecodeStringFromTable(6, 851948894, 'õ'));
			contex.TrimTrailing().Append2(DaemonDataSourceFactory.ResolveName('\u0082', 7, 1485124435, typeof(execmodel.CriteriaExecutor.NestedEntry))).AppendNewLine().EndBlock();
			if (validatorHolder.Payload != null)
			{
				// The validator, if one was bound, is written last, before the closing text.
				validatorHolder.Payload.SetContext(contex);
			}
			contex.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(4, 333518268, 'í')).AppendNewLine();
		}

		static SessionHandler()
		{
			// Registration runs before DefaultContext is built.
			QueryNormalizer2.RegisterResourceResolver();
			DefaultContext = new ConnectionOptions(StringResolver.DecodeString(11L, null, 994170149, 8), "CDC_UNSUPPORTEDQUERY", StringResolver.DecodeString(3L, null, 994170147, 8), "sys_MSSQLSERVER_CDC_CAPTURE_INSTANCE_OBTAINED_COLUMNS", new string[0]);
		}
	}
}

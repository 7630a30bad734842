using MelmeTro;
using MelmeTro.core.j2cs;
using System;
using System.Collections;

namespace DataAccess
{
	internal sealed class ReportNode : IResultTarget
	{
		
		internal static ConnectionOptions Factory;

		
		private TdsSession2.SessionInfo info;

		public ReportNode(TreeNode A_0)
		{
			info = new TdsSession2.SessionInfo();
			string text = null;
			info.SessionName = (text as string);
			object obj = A_0;
			info.Connection = (obj as TreeNode);
			IEnumerable enumerable = Factory.BuildQueryText(A_0);
			// The cast throws if BuildQueryText returns anything other than a string.
			info.SessionName = (string)enumerable;
			ExpressionParser.Parse(info.Connection.GetParent());
			bool flag = QueryBuilder4.SharedSettings.IsExcludedName(info.Connection.GetParent().GetKeyText());
			// Construction fails with QueryException unless the parent's key text passes
			// IsExcludedName.
			if (!flag)
			{
				throw new QueryException(this.GetResultText(), EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(this.GetResultText(), MelmeTro.core.MIMEPart.DecodeString(null, 5, '\'', 278984990), info.Connection.GetParent().GetLabel(), TDS.Core.TDS_Token.DecodeCachedString(typeof(LogServiceAdapter), 6, 1094158632), 'ϻ', 'ϧ'), info.Connection);
			}
		}

		public void SetSession(FeedContext A_0)
		{
			A_0.SetLevel(info.Connection.kind);
			A_0.NotifyStart(this);
			try
			{
				object children = info.Connection.GetCacheList();
				JavaEnumeration elements = (JavaEnumeration)((JavaVector)children).Elements();
				while (elements.HasMoreElements())
				{
					TreeNode node = (TreeNode)elements.NextElement();
					// A child's tag must be null or an IResultTarget, or the cast throws; null
					// tags are skipped.
					IResultTarget target = (IResultTarget)node.tag;
					if (target != null)
					{
						target.SetSession(A_0);
					}
				}
			}
			catch (MIRORELException value)
			{
				A_0.NotifyError(this, value);
				throw;
			}
			finally
			{
				// NotifyEnd sits in finally so the end is reported even when a child throws; on
				// MIRORELException the order is NotifyError, then NotifyEnd, then rethrow.
				A_0.NotifyEnd(this);
			}
		}

		public string GetResultText()
		{
			IComparable comparable = info.SessionName;
			return (string)comparable;
		}

		public void SetContext(BufferedWriter A_0)
		{
			QueryFormatter formatter = A_0 as QueryFormatter;
			if (formatter != null)
			{
				this.WriteChildren(formatter);
			}
			else
			{
				// A writer that is not a QueryFormatter gets Fail and no text.
				A_0.Fail(this.GetResultText());
			}
		}

		private void WriteChildren(QueryFormatter A_0)
		{
			// This node's text goes first, then each child's in list order.
			A_0.AppendQuoted(this.GetResultText()).AppendNewLine();
			object children = info.Connection.GetCacheList();
			JavaEnumeration elements = (JavaEnumeration)((JavaVector)children).Elements();
			while (elements.HasMoreElements())
			{
				TreeNode node = (TreeNode)elements.NextElement();
				IResultTarget target = (IResultTarget)node.tag;
				if (target != null)
				{
					target.SetContext(A_0);
				}
			}
		}

		static ReportNode()
		{
			// Runs before Factory is built, which the constructor needs.
			QueryNormalizer2.RegisterResourceResolver();
			Factory = new ConnectionOptions(StringResolver.DecodeString(7L, null, 994165517, 7), MelmeTro.Formatters.toitalic.DecodeString(991537665, 'w', 7), MelmeTro.core.MIMEPart.DecodeString(null, 7, 'o', 278986541), MelmeTro.Formatters.toitalic.DecodeString(991537683, 'ã', 7), new string[0]);
		}
	}
}

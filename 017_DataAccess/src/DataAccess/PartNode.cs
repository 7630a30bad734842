using System;
using System.Data.Common;
using DataAccess;
namespace DataAccess
{
	/// <summary>
	/// A sub-part that must sit directly under one of four parent kinds and may carry no values of
	/// its own.
	/// </summary>
	internal sealed partial class PartNode:IResultTarget
	{
		internal static ConnectionOptions Descriptor;
		private TreeNode node;
		private FeedSession.StringHolder nameHolder;
		
		public PartNode(TreeNode fc)
		{
			nameHolder = new FeedSession.StringHolder();
			bool t;
			nameHolder.Text = null;
			this.node = fc;
			// The text is built before the checks so that both error messages can include it.
			nameHolder.Text = (System.String) (System.Object) Descriptor.BuildQueryText(fc);
			ExpressionParser.Parse(node.GetParent());
			t =
				node.GetParent().tag is ConnectionSettings ||
				node.GetParent().tag is ConfigReader ||
				node.GetParent().tag is FeedParser ||
				node.GetParent().tag is FeedBuilder;
			
			// Building fails here if the parent type is not supported.
			if (!t)
			{
				throw new QueryException(this.GetResultText(), QueryPreparationStatement.ConcatenateValues<string, string>(this.GetResultText(), MelmeTro.core.MIMEPart.Ⴃ(null, 4, '9', 278979261), 594, 580), node);
			}
			
			// A null value list counts as empty, the same as a list of size zero.
			t = fc.values == null || fc.values.Size() == 0;
			if (!t)
			{
				throw new QueryException(this.GetResultText(), QueryPreparationStatement.ConcatenateValues<string, string>(this.GetResultText(), TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_CapabilityToken), 6, 1094187379), 684, 698), node);
			}
		}
		
		public void  SetSession(FeedContext context)
		{
			// The level is set before the start notice, so listeners see this node's kind.
			context.SetLevel(node.kind);
			context.NotifyStart(this);
			try
			{
				MelmeTro.core.j2cs.JavaEnumeration e = (MelmeTro.core.j2cs.JavaEnumeration) ((MelmeTro.core.j2cs.JavaVector) node.GetCacheList()).Elements();
				while (e.HasMoreElements())
				{
					TreeNode child = (TreeNode) e.NextElement();
					IResultTarget target = (IResultTarget) child.tag;
					// Children without a tag are skipped and get no session.
					if (target != null)
						target.SetSession(context);
				}
			}
			catch (MelmeTro.MIRORELException ex)
			{
				// The error is reported and then rethrown. The finally block still sends the end
				// notice, so every start is paired with an end.
				context.NotifyError(this, ex);
				throw;
			}
			finally
			{
				context.NotifyEnd(this);
			}
		}
		
		public System.String GetResultText()
		{
			return nameHolder.Text;
		}
		
		public void  SetContext(BufferedWriter writer)
		{
			if (writer is QueryFormatter)
			{
				WriteChildren((QueryFormatter) (System.Object) writer);
			}
			else
			{
				// Only a QueryFormatter can write this part. Any other writer is told to fail,
				// using this part's text.
				writer.Fail(this.GetResultText());
			}
		}
		
		private void  WriteChildren(QueryFormatter formatter)
		{
			// The quoted name is written before the children, each of which then appends its own
			// output.
			formatter.AppendQuoted(this.GetResultText()).AppendNewLine();
			MelmeTro.core.j2cs.JavaEnumeration e = (MelmeTro.core.j2cs.JavaEnumeration) ((MelmeTro.core.j2cs.JavaVector) node.GetCacheList()).Elements();
			while (e.HasMoreElements())
			{
				TreeNode child = (TreeNode) e.NextElement();
				IResultTarget target = (IResultTarget) child.tag;
				if (target != null)
					target.SetContext(formatter);
			}
		}
		
		static PartNode()
		{
			QueryNormalizer2.RegisterResourceResolver();
			Descriptor = new ConnectionOptions(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'C', 278979206), MelmeTro.Formatters.toitalic.Ⴃ(991538496, '<', 2), MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0013', 278979228), MelmeTro.Formatters.toitalic.Ⴃ(991538526, 'õ', 1), new System.String[0]);
		}
	}
}

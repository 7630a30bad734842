using Core = MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <Summary>
	/// Collects the items produced for each repeated element.
	/// </Summary>
	sealed class RssItemWriter: Core.IRSBXmlBase, Core.IJsonBase
	{
		/// <summary>
		/// Filled by FireEndRepeatedElement, one item per repeated element, in the order the
		/// callbacks arrive.
		/// </summary>
		private readonly JavaVector<MelmeTro.MIRORELItem> items = new JavaVector<MelmeTro.MIRORELItem>();

		static RssItemWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Hands back the live list rather than a copy, so items added by later callbacks appear in
		/// it.
		/// </summary>
		public JavaVector<MelmeTro.MIRORELItem> GetItems() {
		return items;
		}

		/// <summary>
		/// This is a callback that MelmeTro calls on you base class.  It is called once
		/// a repeated element for xpath has been processed.  It is upto you to process This.
		/// </summary>
		public void FireEndRepeatedElement(MelmeTro.MIRORELContext ctxt)
			{
				object outrow;

				do {
					// A fresh item is made for every element so earlier entries in the list are
					// not overwritten.
					outrow = ctxt.CreateItem();
					MelmeTro.core.Utilities.CopyItem(ctxt.GetOutputItem(), outrow as MelmeTro.MIRORELItem, false);
				} while (false);
			
				// The cast fails if CreateItem returns anything other than an MIRORELItem.
				this.items.Add((MelmeTro.MIRORELItem)(outrow));
			}

		/// <summary>
		/// This is used when there are no elements that are repeated. In such a case you get just one
		/// call back with all the values in the output item.
		/// </summary>
		public void FireOutputItems(JavaArrayList<MelmeTro.MIRORELItem> output)
		{}
	}
}

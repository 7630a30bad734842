/*
 * Holds one Atom link's title, href and rel values as read from an entry; Clone is a shallow
 * member copy, which covers all three string fields.
 */
namespace App.Messaging
{
    internal sealed class AtomLink : CloneableBase
	{
		private string title;

		private string href;

		private string relation;

		public AtomLink()
		{
		}

		public AtomLink(string title, string href, string relation)
		{
			this.title = title;
			this.href = href;
			this.relation = relation;
		}

		public string GetHref()
		{
			return href;
		}

		public string GetTitle()
		{
			return title;
		}

		public string GetRelation()
		{
			return relation;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

/*
 * Builds a two-ended association: after the base reads the name, the End[1] and End[2] paths are
 * selected in turn and each is read into an AssociationEnd, then the association's own path is
 * selected again.
 */
namespace App.Messaging
{
	internal sealed class Association : SchemaElement
	{
		private AssociationEnd firstEnd;

		private AssociationEnd secondEnd;

		public Association(string namespaceName, XmlMarkupParser parser) : base(namespaceName, parser, 1)
		{
			string path = parser.GetLastValue();
			parser.ValidateXPath(path + "/End[1]");
			firstEnd = new AssociationEnd(this.GetNamespaceName(), parser);
			parser.ValidateXPath(path + "/End[2]");
			secondEnd = new AssociationEnd(this.GetNamespaceName(), parser);
			parser.ValidateXPath(path);
		}

		/// <summary>
		/// Compares roles case-insensitively. If both ends share a role, the first end wins, and
		/// null means that no end matches.
		/// </summary>
		public AssociationEnd FindEnd(string role)
		{
			if (StringHelper.EqualsIgnoreCase(role, firstEnd.GetRole()))
			{
				return firstEnd;
			}
			if (StringHelper.EqualsIgnoreCase(role, secondEnd.GetRole()))
			{
				return secondEnd;
			}
			return null;
		}
	}
}

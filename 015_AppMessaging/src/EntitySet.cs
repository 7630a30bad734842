/*
 * Reads an entity set's name and documentation through the base constructor and keeps its
 * EntityType attribute as given, without stripping any namespace.
 */
namespace App.Messaging
{
    internal sealed class EntitySet : SchemaElement
	{
		private string entityTypeName = "";

		public EntitySet()
		{
		}

		public EntitySet(string namespaceName, XmlMarkupParser parser, int version) : base(namespaceName, parser, version)
		{
			entityTypeName = parser.GetAttributeValueByName("EntityType");
		}

		public string GetEntityTypeName()
		{
			return entityTypeName;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

/*
 * Reads the Property[1], Property[2] and following children of the current element into
 * EdmProperty objects until one is missing, then returns the parser to the element's path;
 * GetProperties hands out the live list.
 */
namespace App.Messaging
{
    internal class StructuralType : SchemaElement
	{
		public ObjectList GetProperties()
		{
			return properties;
		}

        private ObjectList properties = new ObjectList();

		public StructuralType(string namespaceName, XmlMarkupParser parser, int version) : base(namespaceName, parser, version)
		{
			string path = parser.GetLastValue();
			for (int index = 1; parser.EvaluateXPath(string.Concat(new object[]
			{
				path,
				"/Property[",
				index,
				"]"
			})); index++)
			{
				properties.Add(new EdmProperty(this.GetNamespaceName(), parser, version));
			}
			parser.ValidateXPath(path);
		}
	}
}

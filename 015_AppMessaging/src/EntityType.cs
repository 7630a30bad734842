/*
 * Extends StructuralType, whose constructor has already read the Property children. It then reads
 * the key property names and the navigation properties under the same element and returns the
 * parser to the element's path.
 */
using System;

namespace App.Messaging
{
    internal sealed class EntityType : StructuralType
	{
		private string[] keyPropertyNames;

		public string[] GetKeyPropertyNames()
		{
			return keyPropertyNames;
		}

		public ObjectList GetNavigationProperties()
		{
			return navigationProperties;
		}

        private ObjectList navigationProperties = new ObjectList();

		public EntityType(string namespaceName, XmlMarkupParser parser, int version) : base(namespaceName, parser, version)
		{
			string path = parser.GetLastValue();
			int index = 1;
            ObjectList keys = new ObjectList();
			// Probes Key/PropertyRef[1], [2] and so on until one is missing, reading each Name
			// while the parser sits on that match.
			for (; parser.EvaluateXPath(string.Concat(new object[]
			{
				path,
				"/Key/PropertyRef[",
				index,
				"]"
			})); index++)
			{
				keys.Add(parser.GetAttributeValueByName("Name"));
			}
			// With no PropertyRef the key array stays null rather than becoming empty.
			if (keys.Count() > 0)
			{
				keyPropertyNames = new string[keys.Count()];
				for (int i = 0; i < keys.Count(); i++)
				{
					keyPropertyNames[i] = (string)keys.Get(i);
				}
			}
			index = 1;
			for (; parser.EvaluateXPath(string.Concat(new object[]
			{
				path,
				"/NavigationProperty[",
				index,
				"]"
			})); index++)
			{
				navigationProperties.Add(new NavigationProperty(this.GetNamespaceName(), parser, version));
			}
			parser.ValidateXPath(path);
		}
	}
}

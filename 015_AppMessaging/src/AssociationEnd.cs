/*
 * Reads one end of an association: its role, its type name, a multiplicity code and an optional
 * delete action, after the base constructor has read the name and documentation.
 */
using System;

namespace App.Messaging
{
	internal sealed class AssociationEnd : SchemaElement
	{
		private int multiplicity;

		private int deleteAction;

		public string GetRole()
		{
			return role;
		}

		public string GetTypeName()
		{
			// Strips the enclosing namespace prefix, so with namespace "Sales" the type
			// "Sales.Customer" comes back as "Customer".
			return this.QualifyName(typeName);
		}

		public int GetMultiplicity()
		{
			return this.multiplicity;
		}

		public int GetDeleteAction()
		{
			return deleteAction;
		}

		private string role = "";

		private string typeName = "";

		public AssociationEnd(string namespaceName, XmlMarkupParser parser) : base(namespaceName, parser, 1)
		{
			string path = parser.GetLastValue();
			role = parser.GetAttributeValueByName("Role");
			typeName = parser.GetAttributeValueByName("Type");
			string multiplicityText = parser.GetAttributeValueByName("Multiplicity");
			// Multiplicity "1" gives 1, "*" gives 2, and any other text gives 0.
			if (StringHelper.EqualsIgnoreCase(multiplicityText, "1"))
			{
				this.multiplicity = 1;
			}
			else if (StringHelper.EqualsIgnoreCase(multiplicityText, "*"))
			{
				this.multiplicity = 2;
			}
			else
			{
				this.multiplicity = 0;
			}
			// deleteAction changes only when an OnDelete child exists: "Cascade" in any case gives
			// 1 and anything else gives 0. Without the child it keeps its default of 0.
			if (parser.EvaluateXPath(parser.GetLastValue() + "/OnDelete"))
			{
				if (StringHelper.EqualsIgnoreCase(parser.GetAttributeValueByName("Action"), "Cascade"))
				{
					deleteAction = 1;
				}
				else
				{
					deleteAction = 0;
				}
			}
			parser.ValidateXPath(path);
		}
	}
}

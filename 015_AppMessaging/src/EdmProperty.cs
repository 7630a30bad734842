/*
 * Reads one property element, keeping every attribute as space-separated name="value" text and
 * picking out its Type and Nullable values.
 */
using System;

namespace App.Messaging
{
	internal sealed class EdmProperty : SchemaElement
	{
		private string attributesText = "";

		private bool nullable = true;

		private string typeName = "";

		public EdmProperty()
		{
		}

		public string GetAttributesText()
		{
			return attributesText;
		}

		public bool IsNullableProperty()
		{
			return nullable;
		}

		public string GetTypeName()
		{
			return this.typeName;
		}

		public bool GetNamespaceName()
		{
			// True for any type outside the Edm. prefix, for example "Sales.Address"; "Edm.String"
			// gives false.
			return !this.typeName.StartsWith("Edm.");
		}

		/// <summary>
		/// Example: attributes Name="Id" Type="Edm.Int32" Nullable="false" give attributesText
		/// Name="Id" Type="Edm.Int32" Nullable="false", with no trailing space, typeName
		/// "Edm.Int32" and nullable false.
		/// </summary>
		public EdmProperty(string namespaceName, XmlMarkupParser parser, int version) : base(namespaceName, parser, version)
		{
			int count = parser.GetAttributeCount();
			for (int i = 0; i < count; i++)
			{
				string attributeName = parser.GetAttributeName(i);
				string attributeValue = parser.GetAttributeValue(i);
				attributesText = attributesText + attributeName + "=\"" + attributeValue + "\"";
				if (i < count - 1)
				{
					attributesText += " ";
				}
				if (StringHelper.EqualsIgnoreCase(attributeName, "Type"))
				{
					this.typeName = attributeValue;
				}
				else if (StringHelper.EqualsIgnoreCase(attributeName, "Nullable"))
				{
					// Only "true", in any case, keeps the property nullable. When no Nullable
					// attribute is present the field keeps its default of true.
					nullable = StringHelper.EqualsIgnoreCase(attributeValue, "true");
				}
			}
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

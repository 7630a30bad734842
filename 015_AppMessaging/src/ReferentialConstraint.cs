/*
 * Holds one referential constraint pair read from the Property and ReferencedProperty attributes;
 * NavigationProperty reports the pair selected by its constraint index.
 */
namespace App.Messaging
{
	internal sealed class ReferentialConstraint : CloneableBase
	{
		private string propertyName = "";

		private string referencedPropertyName = "";

		public ReferentialConstraint(string propertyName, string referencedPropertyName)
		{
			this.propertyName = propertyName;
			this.referencedPropertyName = referencedPropertyName;
		}

		public string GetPropertyName()
		{
			return propertyName;
		}

		public string GetReferencedPropertyName()
		{
			return this.referencedPropertyName;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

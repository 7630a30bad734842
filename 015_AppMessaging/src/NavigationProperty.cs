/*
 * Reads a navigation property in one of two shapes chosen by version. Version 2 reads Type,
 * Partner, Nullable, ContainsTarget, an optional OnDelete child and a list of
 * ReferentialConstraint children, while any other version reads only Relationship, FromRole and
 * ToRole. Fields the chosen shape does not read keep their empty defaults. Others, such as the
 * multiplicities, the target entity set name and the constraint index, are set only by callers
 * through setters. The selected constraint is read back through GetConstraintProperty and
 * GetReferencedProperty.
 */
using System;

namespace App.Messaging
{
    internal sealed class NavigationProperty : SchemaElement
	{
		private int multiplicity;

		private int deleteAction;

		private int fromMultiplicity;

		private int constraintIndex;

		private bool containsTarget;

		private string relationship = "";

		private string fromRole = "";

		private string fromEntityType = "";

		private string sourceNavigation = "";

		private string navigationName = "";

		private string toRole = "";

		private string summary = "";

		private string targetEntitySetName = "";

		private string partnerEntitySet = "";

		private string typeName = "";

		private string partner = "";

		/// <summary>
		/// Filled only for version 2; holds ReferentialConstraint items in document order.
		/// </summary>
		private ObjectList constraints = new ObjectList();

		private bool nullable = true;

		public NavigationProperty()
		{
		}

		public string GetFromRole()
		{
			return fromRole;
		}

		public string GetFromEntityType()
		{
			return fromEntityType;
		}

		public void SetName(string value)
		{
			fromEntityType = value;
		}

		public string GetSourceNavigation()
		{
			return sourceNavigation;
		}

		public void SetLongDescription(string value)
		{
			sourceNavigation = value;
		}

		public int GetMultiplicity()
		{
			return multiplicity;
		}

		public void SetMultiplicity(int value)
		{
			multiplicity = value;
		}

		public string GetName()
		{
			return navigationName;
		}

		public void QualifyName(string value)
		{
			navigationName = value;
		}

		public int GetDeleteAction()
		{
			return deleteAction;
		}

		public void SetDeleteAction(int value)
		{
			deleteAction = value;
		}

		/// <summary>
		/// Strips this element's namespace prefix: with namespace "Sales", "Sales.Order_Customer"
		/// returns "Order_Customer", while GetRelationship returns the text unchanged.
		/// </summary>
		public string GetRelationshipName()
		{
			return base.QualifyName(relationship);
		}

		public string GetToRole()
		{
			return toRole;
		}

		public string GetSummary()
		{
			return summary;
		}

		public void SetEntitySetName(string value)
		{
			summary = value;
		}

		public string GetTargetEntitySetName()
		{
			return targetEntitySetName;
		}

		public void SetTargetEntitySetName(string value)
		{
			targetEntitySetName = value;
		}

		public int GetFromMultiplicity()
		{
			return this.fromMultiplicity;
		}

		public void SetFromMultiplicity(int value)
		{
			this.fromMultiplicity = value;
		}

		public string GetNamespaceName()
		{
			return this.partnerEntitySet;
		}

		public void SetPartnerEntitySet(string value)
		{
			this.partnerEntitySet = value;
		}

		public bool ContainsTarget()
		{
			return containsTarget;
		}

		public bool IsNullable()
		{
			return this.nullable;
		}

		public string GetPartner()
		{
			return this.partner;
		}

		public int GetConstraintCount()
		{
			return constraints.Count();
		}

		public int GetConstraintIndex()
		{
			return constraintIndex;
		}

		public void SetConstraintIndex(int value)
		{
			constraintIndex = value;
		}

		/// <summary>
		/// constraintIndex selects the pair. An index at or beyond the count returns "" instead of
		/// failing, so with two constraints index 2 yields "".
		/// </summary>
		public string GetConstraintProperty()
		{
			if (constraintIndex >= constraints.Count())
			{
				return "";
			}
			return ((ReferentialConstraint)constraints.Get(constraintIndex)).GetPropertyName();
		}

		public string GetReferencedProperty()
		{
			if (constraintIndex >= constraints.Count())
			{
				return "";
			}
			return ((ReferentialConstraint)constraints.Get(constraintIndex)).GetReferencedPropertyName();
		}

		public string GetTypeName()
		{
			return typeName;
		}

		public NavigationProperty(string namespaceName, XmlMarkupParser parser, int version) : base(namespaceName, parser, version)
		{
			if (version == 2)
			{
				typeName = parser.GetAttributeValueByName("Type");
				partner = parser.GetAttributeValueByName("Partner");
				// Only an exact, case-sensitive "false" turns nullable off; ContainsTarget
				// likewise needs an exact "true".
				this.nullable = !parser.GetAttributeValueByName("Nullable").Equals("false");
				containsTarget = parser.GetAttributeValueByName("ContainsTarget").Equals("true");
				// Codes compare in any case: Cascade gives 1, SetNull 2, SetDefault 3 and anything
				// else 0. Without an OnDelete child deleteAction stays 0. Codes 0 and 1 mean the
				// same as in AssociationEnd.
				if (parser.HasNodeAtPath("OnDelete"))
				{
					string action = parser.GetAttributeValueByName("Action");
					if (StringHelper.EqualsIgnoreCase(action, "Cascade"))
					{
						deleteAction = 1;
					}
					else if (StringHelper.EqualsIgnoreCase(action, "SetNull"))
					{
						deleteAction = 2;
					}
					else if (StringHelper.EqualsIgnoreCase(action, "SetDefault"))
					{
						deleteAction = 3;
					}
					else
					{
						deleteAction = 0;
					}
					// ".." is passed after the child has been read, matching the HasNodeAtPath
					// before it, so the next relative lookup starts from the navigation property
					// again.
					parser.ValidateXPath("..");
				}
				// Cleared first so the list holds only this element's constraints.
				constraints.Clear();
				int index = 1;
				// The post-increment tries ReferentialConstraint[1], then [2] and so on, and stops
				// at the first index with no node.
				while (parser.HasNodeAtPath("ReferentialConstraint[" + index++ + "]"))
				{
					ReferentialConstraint constraint = new ReferentialConstraint(parser.GetAttributeValueByName("Property"), parser.GetAttributeValueByName("ReferencedProperty"));
					constraints.Add(constraint);
					parser.ValidateXPath("..");
				}
				// Returning here leaves Relationship, FromRole and ToRole empty for version 2.
				return;
			}
			relationship = parser.GetAttributeValueByName("Relationship");
			fromRole = parser.GetAttributeValueByName("FromRole");
			toRole = parser.GetAttributeValueByName("ToRole");
		}

		public string GetRelationship()
		{
			return relationship;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

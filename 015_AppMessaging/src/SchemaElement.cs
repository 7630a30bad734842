/*
 * Base for schema items read from metadata markup. It stores the enclosing namespace and reads the
 * Name attribute, and for versions below 2 it also reads the Documentation Summary and
 * LongDescription. QualifyName lets subclasses strip the enclosing namespace from type references.
 * Subclass constructors run this constructor first, then read their own attributes from the same
 * parser.
 */
using System;

namespace App.Messaging
{
	internal abstract class SchemaElement : CloneableBase
	{
		public const int DefaultVersion = 903;

		public const int VersionNone = 0;

		public const int VersionOne = 1;

		public const int VersionTwo = 2;

		public const int KindNone = 0;

		public const int KindPrimitive = 1;

		public const int KindComplex = 2;

		public const int KindEntity = 3;

		private string namespaceName = "";

		private string name = "";

		private string longDescription = "";

		private string summary = "";

		protected internal int documentationLevel = 1;

		public SchemaElement()
		{
		}

		public SchemaElement(string namespaceName, XmlMarkupParser parser, int version)
		{
			this.namespaceName = namespaceName;
			name = parser.GetAttributeValueByName("Name");
			// Documentation children are looked up only for versions below 2. For version 2,
			// summary and longDescription stay empty unless a setter fills them.
			if (version < 2)
			{
				string path = parser.GetLastValue();
				if (parser.EvaluateXPath(path + "/Documentation/Summary"))
				{
					this.summary = parser.GetCurrentNodeName();
				}
				if (parser.EvaluateXPath(path + "/Documentation/LongDescription"))
				{
					longDescription = parser.GetCurrentNodeName();
				}
				// The element's own path is selected again after the lookups, so subclass reads
				// start from the element and not from a Documentation child.
				parser.ValidateXPath(path);
			}
			// documentationLevel ends up holding the version passed in.
			documentationLevel = version;
		}

		public string GetNamespaceName()
		{
			return this.namespaceName;
		}

		public string GetName()
		{
			return name;
		}

		public void SetName(string value)
		{
			name = value;
		}

		public string GetLongDescription()
		{
			return longDescription;
		}

		public void SetLongDescription(string value)
		{
			longDescription = value;
		}

		public string GetSummary()
		{
			return this.summary;
		}

		public void SetSummary(string value)
		{
			this.summary = value;
		}

		/// <summary>
		/// Removes the prefix only when it is the namespace followed by a dot. With namespace
		/// "Sales", "Sales.Customer" gives "Customer", while "Other.Customer" and an empty name
		/// come back unchanged.
		/// </summary>
		protected internal string QualifyName(string typeName)
		{
			if (!StringUtil.IsEmpty(typeName) && typeName.StartsWith(this.namespaceName + "."))
			{
				typeName = StringUtil2.Substring(typeName, this.namespaceName.Length + 1);
			}
			return typeName;
		}
	}
}

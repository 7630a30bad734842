/*
 * Holds one flattened entry property: its slash-separated name, text value, null flag, type name,
 * full path and raw attribute text. It also maps the type name to the value kind that
 * JsonPayloadWriter uses to decide whether to quote the value.
 */
using System;

namespace App.Messaging
{
	internal sealed class EntryProperty : CloneableBase
	{
		private string attributes;

		private string name;

		private string value;

		private string fullPath;

		private bool isNull;

		private string typeName;

		public EntryProperty()
		{
		}

		public EntryProperty(string name, string value)
		{
			this.SetName(name);
			this.SetValue(value);
		}

		public EntryProperty(string name, string value, string typeName)
		{
			this.SetName(name);
			this.SetValue(value);
			this.SetTypeName(typeName);
		}

		public string GetAttributes()
		{
			return attributes;
		}

		public void SetAttributes(string value)
		{
			attributes = value;
		}

		public string GetName()
		{
			return this.name;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		public string GetValue()
		{
			return value;
		}

		public void SetValue(string value)
		{
			// The null flag follows the value, so a later SetValue overrides an earlier SetIsNull.
			// Call SetIsNull after SetValue to keep an explicit flag.
			this.value = value;
			this.isNull = StringUtil.IsEmpty(value);
		}

		public string GetFullPath()
		{
			return fullPath;
		}

		internal void SetFullPath(string value)
		{
			fullPath = value;
		}

		public bool IsNull()
		{
			return this.isNull;
		}

		public void SetIsNull(bool value)
		{
			this.isNull = value;
			// Setting true also empties the value; false leaves the value as it is.
			if (value)
			{
				this.value = "";
			}
		}

		public string GetTypeName()
		{
			return this.typeName;
		}

		public void SetTypeName(string value)
		{
			this.typeName = value;
		}

		/// <summary>
		/// Matches by substring, so "Edm.Int16", "Edm.Int32" and "Edm.Int64" all give 3 and
		/// "Edm.Boolean" gives 4. Any other, null or empty type gives 2, which the writer quotes.
		/// </summary>
		public int GetPrimitiveKind()
		{
			if (!StringUtil2.IsNullOrEmpty(this.typeName))
			{
				if (this.typeName.IndexOf("Edm.Double") >= 0 || this.typeName.IndexOf("Edm.Float") >= 0 || this.typeName.IndexOf("Edm.Int") >= 0)
				{
					return 3;
				}
				if (this.typeName.IndexOf("Edm.Boolean") >= 0)
				{
					return 4;
				}
			}
			return 2;
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

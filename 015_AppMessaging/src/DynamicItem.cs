/*
 * Base class for computed items. Unsupported operations throw a MirorelException that names
 * ItemName. The remaining accessors rest on GetAttr and WriteAttr, which subclasses override:
 * counts, indexed reads and value lists come from GetAttr, while SetAttr, SetAttrValues and
 * TrySetAttr route to WriteAttr.
 */
using System;               // Exception
using System.Collections;   // Queue

namespace App.Messaging
{
	internal class DynamicItem : DataRecord
	{
		/// <summary>
		/// Subclasses set this in their constructors, and every error message below includes it.
		/// </summary>
		public string ItemName = "_dyntemp";
		public override void CopyFrom(DataRecord source, bool flag)
		{
			throw new MirorelException("mirorel:item", "CopyFrom operation is not supported by " + this.ItemName);
		}
		public override string GetAttrAt(string name, bool flag, int index)
		{
			// Only index 1 is valid because each attribute holds a single value here; index 2
			// throws.
			if (index == 1)
			{
				return this.GetAttr(name, flag);
			}

			throw new MirorelException("mirorel:item", "Invalid index, there is only a single value for the attribute " + name
				 + " in item " + this.ItemName);
		}
		public override int CountAttr(string name, bool flag)
		{
			int count = 1;
			// The count is 1 or 0 depending on whether GetAttr returns null. On this base class
			// GetAttr throws, so this call throws too.
			if (this.GetAttr(name, flag) == null)
			{
				count = 0;
			}
			return count;
		}
		public override string GetAttr(string name, bool flag)
		{
			throw new MirorelException("mirorel:item", "getAttr operation is not supported by " + this.ItemName);
		}
		public override ObjectList3 GetAttrValues(string name, bool flag)
		{
			ObjectList3 values = new ObjectList3();
			string value = null;
			// Exceptions from GetAttr are discarded and end up as a null result, the same as a
			// missing value.
			try
			{
				value = this.GetAttr(name, flag);
			}
			catch (Exception)
			{
			}
			if (value != null)
			{
				values.Add(value);
			}
			else
			{
				// Null rather than an empty list marks a missing attribute.
				values = null;
			}
			return values;
		}
		public override void SetAttrValues(string name, ObjectList3 values)
		{
			// Only the first value is written and extra values are dropped. A null or empty list
			// does nothing.
			if (values != null && values.Size() > 0)
			{
				try
				{
					WriteAttr(name, (string)(values.Get(0)));
				}
				catch (Exception)
				{
				}
			}
		}
		public override void SetAttr(string name, string value)
		{
			// Write failures are swallowed here; TrySetAttr is the variant that reports success as
			// a bool.
			try
			{
				WriteAttr(name, value);
			}
			catch (Exception)
			{
			}
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			return new ObjectList3();
		}
		public override void ResetAttr(string name, string value)
		{
		}
		public override void ApplyAttr(string name, string value)
		{
		}
		public override bool TrySetAttr(string name, string value)
		{
			try
			{
				WriteAttr(name, value);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		public override void WriteAttr(string name, string value)
		{
			throw new MirorelException("mirorel:item", "setAttr operation is not supported by " + this.ItemName);
		}
		public override void AppendAttr(string name, string value)
		{
			throw new MirorelException("mirorel:item", "AppendAttr operation is not supported by " + this.ItemName);
		}
		public override string GetAttrDefault(string name)
		{
			return null;
		}
		public override void ClearAttr(string name)
		{
			throw new MirorelException("mirorel:item", "ClearAttr operation is not supported by " + this.ItemName);
		}
		public override PropertyMap CreateValueMap()
		{
			return new PropertyMap();
		}
	}
}

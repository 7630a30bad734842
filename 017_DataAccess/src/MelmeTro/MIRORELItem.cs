using System.Collections;

namespace MelmeTro
{
	/// <summary>
	/// A script item: named attributes, each with one or more string values. Implemented over a
	/// ConfigNode (VectorMirorelItem) and over a plain attribute table (AttributeItem).
	/// </summary>
	public interface MIRORELItem
	{
		string GetAttr(string name);

		/// <summary>
		/// The attribute's value at the index, from 0 to GetAttrCount(name) - 1.
		/// </summary>
		string GetAttr(string name, int index);

		int GetAttrCount(string name);

		string[] ListAttrs();

		string[] ListAttrs(string pattern);

		void SetAttr(string name, string value);

		void CopyFrom(MIRORELItem item);

		bool IsVectorItem();

		void UseVectorItem(bool value);

		Hashtable GetKeyIndex();

		void SetKeyIndex(Hashtable keyIndex);

		void SetValues(ArrayList values);
	}
}

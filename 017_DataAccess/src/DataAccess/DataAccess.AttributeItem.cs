using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections;

namespace DataAccess
{
	/// <summary>
	/// Item that stores named attributes, each holding a list of values.
	/// </summary>
	internal sealed class AttributeItem : MIRORELItem
	{
		// ----------------------------------
		// Methods to support MIRORELItem.
		// ----------------------------------

		/// <summary>
		/// Gets the item namespace.
		/// </summary>
		/// <param name="name">namespace name</param>
		/// <returns>Item namespace value.</returns>
		public string GetNamespace(string name)
		{
			// No namespaces are kept, so every name gives null.
			return null;
		}

		/// <summary>
		/// Sets namespace.
		/// </summary>
		/// <param name="name">namespace name.</param>
		/// <param name="value">namespace value.</param>
		/// <exception cref="MIRORELException">not supported.</exception>
		public void SetNamespace(string name, string value)
		{
			throw new MIRORELException(StringResolver.CreateValue(4L, null, 994097098, 4), ReturnValueCommand.CreateSized(1079435259, 9, 1, 0L));
		}

		/// <summary>
		/// Get first attribute's value.
		/// </summary>
		/// <param name="name">attribute name.</param>
		/// <returns>attribute value.</returns>
		public string GetAttr(string name)
		{
			// Reads the value at index 0.
			return GetAttr(name, 0);
		}

		/// <summary>
		/// Get specified index attribute value.
		/// </summary>
		/// <param name="name">attribute name.</param>
		/// <param name="index">attribute index, index from "0" to "# attribute - 1".</param>
		/// <returns>attribute value.</returns>
		public string GetAttr(string name, int index)
		{  
			object obj;

			name = StringConverter2.Normalize<string>(name, 'Ɓ', 'ƛ');
			// Lookup uses the normalized name, matching how SetAttr stores it.
			if (!ShellChannel.ContainsKeyOf<Hashtable, object>(attributes, name, 610, 624))
			{
				return ResponseParser.Encode(3, 333513041, '§');
			}
			obj = attributes.Get(name);
			// A name whose entry is missing, not a string list, or empty returns the same result
			// as an unknown name.
			if (!(obj is JavaVector<string>) || ((JavaVector<string>)obj).Size() <= 0)
			{
				return ResponseParser.Encode(3, 333513041, '§');
			}
			// The index is passed straight to the list; callers keep it within 0 to count - 1.
			return ((JavaVector<string>)obj).Get(index);
		}

		/// <summary>
		/// Get the size of attrs.
		/// </summary>
		/// <param name="name">attribute name.</param>
		/// <returns>number of attributes.</returns>
		public int GetAttrCount(string name)
		{
			name = StringConverter2.Normalize<string>(name, 'Ɓ', 'ƛ');
			if (!ShellChannel.ContainsKeyOf<Hashtable, object>(attributes, name, 610, 624))
			{
				return 0;
			}
			object obj = attributes.Get(name);
			return (obj is JavaVector<string>) ? ((JavaVector<string>)obj).Size() : 0;
		}

		/// <summary>
		/// Get all attribute name list.
		/// </summary>
		/// <returns>name list.</returns>
		public string[] ListAttrs()
		{
			return ListAttrs(ResponseParser.Encode(3, 333513041, '7')) as string[];
		}

		/// <summary>
		/// Get all attribute names.
		/// </summary>
		/// <param name="name">condition name.</param>
		/// <returns>Attribute name list.</returns>
		public string[] ListAttrs(string name)
		{
			object objs;

			objs = new JavaVector<string>(); 
			// Names come out in the table's key enumeration order, not in the order they were set.
			JavaEnumeration keys = (JavaEnumeration)attributes.Keys();
			while (keys.HasMoreElements())
			{
				ValueResultSet.AddElement<object, ArrayList>((JavaVector<string>)objs, (string)keys.NextElement(), 625, 576);
			}
			// Converts the collected names to a typed string array; no attributes gives an empty
			// array.
			return (string[])(object)AesCipher.AesEncryptor.ToTypedArray<Type, ArrayList>((JavaVector<string>)objs, typeof(string), 194, 147);
		}

		/// <summary>
		/// Set the first attribute with designated name and value.
		/// </summary>
		/// <param name="name">attribute name.</param>
		/// <param name="value">attribute value.</param>
		public void SetAttr(string name, string value)
		{
			// Index 0 replaces the first value, or appends when the name has no values yet.
			SetAttr(name, value, 0);
		}

		/// <summary>
		/// Add name value pairs. Not supported.
		/// </summary>
		/// <param name="name">name.</param>
		/// <param name="value">value.</param>
		public void AppendAttr(string name, string value)
		{
			throw new MIRORELException(StringResolver.CreateValue(15L, null, 994097102, 0), ReturnValueCommand.CreateSized(1079435258, 5, 0, 12L));
		}

		/// <summary>
		/// Set specified name and value.
		/// </summary>
		/// <param name="name">attribute name, if attribute name does not exist this will be as a new name.</param>
		/// <param name="value">attribute value.</param>
		/// <param name="index">index; when index &lt; 0 or beyond the last value, the value is appended.</param>
		public void SetAttr(string name, string value, int index)
		{
			object objs;

			// The name is normalized before lookup and store, so callers reach the same entry
			// whatever form of the name they pass.
			name = StringConverter2.Normalize<string>(name, 'Ɨ', 'ƍ');
			objs = null;
			if (ShellChannel.ContainsKeyOf<Hashtable, object>(attributes, name, 396, 414))
			{
				objs = attributes.Get(name);
			}
			// A name that is absent, or whose entry is not a string list, gets a fresh empty list
			// stored under it, so the set below always has a list to write to.
			if (!(objs is JavaVector<string>))
			{
				objs = new JavaVector<string>();
				attributes.Put(name, (JavaVector<string>)objs);
			}
			// An index below zero or at or past the end appends instead of padding; with two
			// values stored, index 5 puts the new value at position 2.
			if (index <= -1 || index >= ((JavaVector<string>)objs).Size())
			{
				((JavaVector<string>)objs).Add(value);
			}
			else
			{
				// Only indexes inside the current list reach here, so this overwrites an existing
				// slot and leaves the list size unchanged.
				MaxFunction.FillList<object, ArrayList>((JavaVector<string>)objs, index, value, 30, 23);
			}
		}

		/// <summary>
		/// Set attribute by index. Not supported.
		/// </summary>
		public void SetAttr(int index, string value)
		{
			throw new MIRORELException(StringResolver.CreateValue(6L, null, 994097097, 7), ReturnValueCommand.CreateSized(1079435258, 14, 0, 9L));
		}

		/// <summary>
		/// Set attribute by index. Not supported.
		/// </summary>
		public void SetAttr(int index, string value, int valueIndex)
		{
			throw new MIRORELException(StringResolver.CreateValue(8L, null, 994097094, 8), ReturnValueCommand.CreateSized(1079435260, 14, 6, 10L));
		}

		/// <summary>
		/// Remove all attributes.
		/// </summary>
		/// <param name="name">attribute name.</param>
		public void ClearAttrs(string name)
		{
			ResultSetResponse.ClearTable<Hashtable>(attributes, 'æ', '\u008A');
		}

		/// <summary>
		/// Replace all attributes with copies of the other item's attributes.
		/// </summary>
		/// <param name="item">source item.</param>
		public void CopyFrom(MIRORELItem item)
		{
			// Clearing comes first, so a null source still leaves this item with no attributes.
			ClearAttrs(ResponseParser.Encode(3, 333513041, '\r'));
			// A source of another item type fails this cast; a null source passes it and is
			// handled below.
			AttributeItem source = (AttributeItem)item;
			if (source == null)
			{
				return;
			}
			JavaEnumeration keys = (JavaEnumeration)source.attributes.Keys();
			while (keys.HasMoreElements())
			{
				string key = (string)keys.NextElement();
				object values = source.attributes.Get(key);
				// Each value list is rebuilt as a new list, so later sets on either item do not
				// change the other's values. Keys are taken as stored in the source, already
				// normalized.
				attributes.Put(key, new JavaVector<string>((ICollection)(values as JavaVector<string>)));
			}
		}

		/// <summary>
		/// Vector mode has no effect on this item.
		/// </summary>
		public void UseVectorItem(bool value)
		{
		}

		/// <summary>
		/// This item never acts as a vector item.
		/// </summary>
		public bool IsVectorItem()
		{
			return false;
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public Hashtable GetKeyIndex()
		{
			throw new MIRORELException(StringResolver.CreateValue(9L, null, 994097101, 3), ReturnValueCommand.CreateSized(1079435259, 30, 1, 11L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public void SetKeyIndex(Hashtable keyIndex)
		{
			throw new MIRORELException(StringResolver.CreateValue(1L, null, 994097098, 4), ReturnValueCommand.CreateSized(1079435263, 4, 5, 8L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public ArrayList GetValues()
		{
			throw new MIRORELException(StringResolver.CreateValue(11L, null, 994097100, 2), ReturnValueCommand.CreateSized(1079435261, 1, 7, 11L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public void SetValues(ArrayList values)
		{
			throw new MIRORELException(StringResolver.CreateValue(4L, null, 994097103, 1), ReturnValueCommand.CreateSized(1079435257, 17, 3, 9L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public void SetAttrValues(string name, ArrayList values)
		{
			throw new MIRORELException(StringResolver.CreateValue(7L, null, 994097102, 0), ReturnValueCommand.CreateSized(1079435258, 21, 0, 13L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public int GetAttrIndex(string name)
		{
			throw new MIRORELException(StringResolver.CreateValue(10L, null, 994097097, 7), ReturnValueCommand.CreateSized(1079435259, 1, 1, 13L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public string GetAttr(int index)
		{
			throw new MIRORELException(StringResolver.CreateValue(6L, null, 994097097, 7), ReturnValueCommand.CreateSized(1079435261, 30, 7, 1L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public string GetAttr(int index, int valueIndex)
		{
			throw new MIRORELException(StringResolver.CreateValue(3L, null, 994097102, 0), ReturnValueCommand.CreateSized(1079435256, 10, 2, 7L));
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public int GetAttrCount(int index)
		{
			throw new MIRORELException(StringResolver.CreateValue(8L, null, 994097094, 8), ReturnValueCommand.CreateSized(1079435263, 8, 5, 1L));
		}

		/// <summary>
		/// Each instance owns its own table; every name maps to its own ordered value list.
		/// </summary>
		private JavaHashtable<string, JavaVector<string>> attributes = new JavaHashtable<string, JavaVector<string>>();

		public AttributeItem()
		{
		}

		/// <summary>
		/// Runs once per application domain, before the first instance or static member of this
		/// type is used.
		/// </summary>
		static AttributeItem()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Holds a string property table together with its state info.
		/// </summary>
		internal sealed class LookupState
		{
			internal JavaHashtable<string, string> properties;

			internal EntityEncoder stateInfo;

			internal LookupState()
			{
			}
		}

		/// <summary>
		/// Carries the settings of one request: query, table and cursor names, row range, paging,
		/// filter, sort, join operands, connection target, timeout, retries and cache use.
		/// </summary>
		internal sealed class RequestContext
		{
			internal nsoftware.core.IOdataEvents eventSink;
			internal string queryText;
			internal string tableName;
			internal string cursorName;
			internal int startRow;
			internal int endRow;
			internal int pageSize;
			internal int pageIndex;
			internal ValueStore2 filterClause;
			internal FileTransfer sortClause;
			internal ItemList leftOperand;
			internal ItemList rightOperand;
			internal SqlExpression3 joinType;
			internal int timeout;
			internal string hostName;
			internal int port;
			internal int retryCount;
			internal bool useCache;

			internal RequestContext()
			{
			}
		}
	}

	internal abstract class ItemBase
	{
		internal ColumnDefinition[] entries;
		internal JavaVector valueList;
		internal string name;
		internal int sizeHint;
		internal int lineCount;
		internal int maxLength;
		internal int offset;

		protected ItemBase()
		{
		}
	}
}

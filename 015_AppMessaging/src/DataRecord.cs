using System;

namespace App.Messaging
{
	/// <summary>
	/// A script item: named attributes, each with one or more string values (MirorelAttributes),
	/// namespace declarations (prefix to URI), and the linked items whose attributes are read when
	/// a lookup with the recursive flag finds nothing here. A name may end in #n to mean its n-th
	/// value (from 1).
	/// The overridable operations come in pairs named by the two kinds of subclasses (GetAttr and
	/// GetValue, SetAttr and SetValue, ...): the first of a pair calls the second, which does the
	/// work, and the other names used by callers lead to the first, so an override of either is
	/// reached.
	/// </summary>
	internal class DataRecord
	{
		/// <summary>
		/// The item's name.
		/// </summary>
		public string itemName;

		private MirorelAttributes attrs;
		private PropertyMap namespaces;
		private ObjectList3 links = new ObjectList3();

		/// <summary>
		/// Set while a lookup walks this item's links: items may link each other both ways (an
		/// operation's meta and the caller's), and a walk that comes back here stops.
		/// </summary>
		private bool visiting;
		private bool indexed;
		private bool strict;

		public DataRecord()
		{
			attrs = new MirorelAttributes();
		}

		public DataRecord(string name) : this()
		{
			itemName = name;
		}

		public DataRecord(string name, bool caseSensitive, bool indexed)
		{
			itemName = name;
			attrs = new MirorelAttributes(caseSensitive);
			this.indexed = indexed;
		}

		public string Name
		{
			get { return itemName; }
			set { itemName = value; }
		}

		// Copies.

		/// <summary>
		/// A copy with its own name and value lists (a multi-valued slot is shared unless deep),
		/// namespaces and links.
		/// </summary>
		public static DataRecord Copy(DataRecord source, bool deep)
		{
			DataRecord copy = new DataRecord(source.itemName);
			copy.attrs = MirorelAttributes.Duplicate(source.attrs);
			copy.attrs.SetPrefixes(new ObjectList3(source.attrs.GetPrefixes()));
			if (deep)
			{
				ObjectList3 values = copy.attrs.GetValues();
				for (int index = 0; index < values.Size(); index++)
				{
					if (values.Get(index) is ObjectList3)
					{
						values.SetAt(new ObjectList3((ObjectList3)values.Get(index)), index);
					}
				}
			}
			if (source.namespaces != null)
			{
				copy.namespaces = new PropertyMap(source.namespaces);
			}
			copy.links = new ObjectList3(source.links);
			copy.indexed = source.indexed;
			copy.strict = source.strict;
			return copy;
		}

		/// <summary>
		/// An item over the same attributes as source: a change through either shows in both.
		/// </summary>
		public static DataRecord CreateView(DataRecord source, bool caseSensitive)
		{
			DataRecord view = new DataRecord(source.itemName);
			view.attrs = MirorelAttributes.CloneShallow(source.attrs);
			view.namespaces = source.namespaces;
			view.links = source.links;
			return view;
		}

		/// <summary>
		/// Takes the attributes and namespaces of source; with overwrite a name present in both
		/// gets the source's value, else it keeps its own.
		/// </summary>
		public virtual void CopyFrom(DataRecord source, bool overwrite)
		{
			if (source == null)
			{
				return;
			}
			if (overwrite)
			{
				attrs.MergeFrom(source.attrs);
			}
			else
			{
				IReadable names = source.attrs.GetAttributes().GetKeys();
				while (names.HasValue())
				{
					string name = (string)names.GetValueObject();
					if (attrs.FindIndexCase(name, true) == -1)
					{
						attrs.SetValue(name, source.attrs.GetValue(name));
					}
				}
			}
			if (source.namespaces != null)
			{
				IReadable prefixes = source.namespaces.GetKeys();
				while (prefixes.HasValue())
				{
					object prefix = prefixes.GetValueObject();
					if (overwrite || !GetNamespaces().ContainsKey(prefix))
					{
						GetNamespaces().Put(prefix, source.namespaces.Get(prefix));
					}
				}
			}
		}


		/// <summary>
		/// Adds the attributes of source that this item lacks.
		/// </summary>
		public void Merge(DataRecord source)
		{
			CopyFrom(source, false);
		}

		// Linked items.

		public ObjectList3 GetLinks()
		{
			return links;
		}

		public void LinkTo(DataRecord item)
		{
			links.Add(item);
		}

		public void ClearLinks()
		{
			links.Clear();
		}

		/// <summary>
		/// Drops every attribute and link.
		/// </summary>
		public void Reset()
		{
			attrs = new MirorelAttributes(attrs.IsCaseSensitive(), new PropertyMap(), new ObjectList3(), attrs.GetPrefixes());
			links.Clear();
		}

		// Reading.

		public virtual string GetAttr(string name, bool recursive)
		{
			return GetValue(name, recursive);
		}

		/// <summary>
		/// The value, the n-th one for name#n; null when missing. An attribute with more than one
		/// value must be read with #n.
		/// </summary>
		public virtual string GetValue(string name, bool recursive)
		{
			int position;
			string baseName = SplitPosition(name, out position);
			if (attrs.FindIndex(baseName) != -1)
			{
				return (string)attrs.GetSingleValue(baseName, position - 1);
			}
			if (recursive && !visiting)
			{
				visiting = true;
				try
				{
					for (int index = 0; index < links.Size(); index++)
					{
						string value = ((DataRecord)links.Get(index)).GetAttr(name, true);
						if (value != null)
						{
							return value;
						}
					}
				}
				finally
				{
					visiting = false;
				}
			}
			return null;
		}


		/// <summary>
		/// The value a parsed name selects: name#n the n-th value (null when there are fewer),
		/// name# the count of values, a plain name the value.
		/// </summary>
		public string GetParsedValue(ConnectionOptions name, bool recursive)
		{
			string fullName = name.Token == null ? name.Scheme : name.Token + ":" + name.Scheme;
			if (!name.Realm)
			{
				return GetAttr(fullName, recursive);
			}
			ObjectList3 values = GetAttrValues(fullName, recursive);
			if (name.Port == -1)
			{
				return "" + (values == null ? 0 : values.Size());
			}
			if (values == null || values.Size() < name.Port)
			{
				return null;
			}
			return (string)values.Get(name.Port - 1);
		}

		public string GetString(string name, bool recursive)
		{
			return GetAttr(name, recursive);
		}

		public string GetAttrText(string name, bool recursive)
		{
			return GetAttr(name, recursive);
		}

		public string FindValue(string name, bool recursive)
		{
			return GetAttr(name, recursive);
		}

		public string ReadAttr(string name, bool recursive)
		{
			return GetAttr(name, recursive);
		}

		public string GetAttr(string name)
		{
			return GetAttr(name, true);
		}

		public string GetValue(string name)
		{
			return GetAttr(name, true);
		}

		public string Get(string name)
		{
			return GetAttr(name, true);
		}

		public string Lookup(string name)
		{
			return GetAttr(name, true);
		}

		public virtual string GetAttrAt(string name, bool recursive, int position)
		{
			return GetValueAt(name, recursive, position);
		}

		/// <summary>
		/// The value at position (from 1), or null.
		/// </summary>
		public virtual string GetValueAt(string name, bool recursive, int position)
		{
			ObjectList3 values = GetAttrValues(name, recursive);
			if (values == null || position < 1 || position > values.Size())
			{
				return null;
			}
			return (string)values.Get(position - 1);
		}

		public string GetValueAt(string name, int position)
		{
			return GetAttrAt(name, true, position);
		}

		public virtual ObjectList3 GetAttrValues(string name, bool recursive)
		{
			return GetValues(name, recursive);
		}

		/// <summary>
		/// A copy of the values, or null when the attribute is missing.
		/// </summary>
		public virtual ObjectList3 GetValues(string name, bool recursive)
		{
			ObjectList3 values = attrs.GetValueList(name);
			if (values != null)
			{
				return new ObjectList3(values);
			}
			if (recursive && !visiting)
			{
				visiting = true;
				try
				{
					for (int index = 0; index < links.Size(); index++)
					{
						values = ((DataRecord)links.Get(index)).GetAttrValues(name, true);
						if (values != null)
						{
							return values;
						}
					}
				}
				finally
				{
					visiting = false;
				}
			}
			return null;
		}

		public ObjectList3 GetList(string name, bool recursive)
		{
			return GetAttrValues(name, recursive);
		}

		public virtual int CountAttr(string name, bool recursive)
		{
			return CountValues(name, recursive);
		}

		public virtual int CountValues(string name, bool recursive)
		{
			ObjectList3 values = GetAttrValues(name, recursive);
			return values == null ? 0 : values.Size();
		}

		public int GetValueCount(string name)
		{
			return CountAttr(name, true);
		}

		// Names.

		public virtual ObjectList3 ListAttrs(string pattern, bool recursive)
		{
			return FindNames(pattern, recursive);
		}

		/// <summary>
		/// The names matching the pattern (all names for null or empty; * and a prefix as in
		/// prefix:*), in the order they were added, then those of the linked items when
		/// recursive.
		/// </summary>
		public virtual ObjectList3 FindNames(string pattern, bool recursive)
		{
			ObjectList3 result = new ObjectList3();
			PropertyMap names = attrs.GetAttributes();
			PropertyMap matching;
			if (string.IsNullOrEmpty(pattern))
			{
				matching = names;
			}
			else
			{
				matching = new PropertyMap();
				ConnectionOptions options = MirorelHelpers.ParseMirorelNameWithCase(pattern, attrs.IsCaseSensitive());
				if (options != null)
				{
					attrs.CollectMatching(options, matching, recursive);
				}
			}
			string[] ordered = new string[matching.Size()];
			int[] order = new int[ordered.Length];
			int count = 0;
			IReadable keys = matching.GetKeys();
			while (keys.HasValue())
			{
				string name = (string)keys.GetValueObject();
				ordered[count] = name;
				order[count++] = attrs.GetIndexOf(name);
			}
			Array.Sort(order, ordered);
			foreach (string name in ordered)
			{
				result.Add(name);
			}
			if (recursive && !visiting)
			{
				visiting = true;
				try
				{
					for (int index = 0; index < links.Size(); index++)
					{
						foreach (object name in ((DataRecord)links.Get(index)).ListAttrs(pattern, true))
						{
							if (!result.Contains(name))
							{
								result.Add(name);
							}
						}
					}
				}
				finally
				{
					visiting = false;
				}
			}
			return result;
		}

		public ObjectList3 GetNames(string pattern, bool recursive)
		{
			return ListAttrs(pattern, recursive);
		}

		public ObjectList3 FindNames(string pattern)
		{
			return ListAttrs(pattern, false);
		}

		public ObjectList3 FindAttrs(string pattern)
		{
			return ListAttrs(pattern, false);
		}

		/// <summary>
		/// A new item holding the attributes whose names match the pattern.
		/// </summary>
		public virtual DataRecord WithFilter(string pattern, bool recursive)
		{
			DataRecord result = new DataRecord(itemName);
			result.namespaces = namespaces;
			foreach (object name in ListAttrs(pattern, recursive))
			{
				result.SetAttrValues((string)name, GetAttrValues((string)name, recursive));
			}
			return result;
		}

		// Writing.

		public virtual void SetAttr(string name, string value)
		{
			SetValue(name, value);
		}

		/// <summary>
		/// Replaces the value; name#n replaces only the n-th value, and name# adds a value after
		/// those the attribute has.
		/// </summary>
		public virtual void SetValue(string name, string value)
		{
			int position;
			string baseName = SplitPosition(name, out position);
			if (position > 0)
			{
				attrs.SetIndexed(baseName, value, position - 1);
			}
			else if (name != null && name.Length > 1 && name[name.Length - 1] == '#')
			{
				attrs.AddValue(name.Substring(0, name.Length - 1), value);
			}
			else
			{
				attrs.SetValue(name, value);
			}
		}

		public void SetValue(string name, ObjectList3 values)
		{
			SetAttrValues(name, values);
		}




		public void Set(string name, string value)
		{
			SetAttr(name, value);
		}

		public virtual void WriteAttr(string name, string value)
		{
			SetValueStrict(name, value);
		}

		public virtual void SetValueStrict(string name, string value)
		{
			SetValue(name, value);
		}

		public virtual bool TrySetAttr(string name, string value)
		{
			return TrySetValue(name, value);
		}

		public virtual bool TrySetValue(string name, string value)
		{
			try
			{
				WriteAttr(name, value);
				return true;
			}
			catch (MirorelException)
			{
				return false;
			}
		}

		public virtual void SetAttrValues(string name, ObjectList3 values)
		{
			SetValues(name, values);
		}

		/// <summary>
		/// A null list removes the attribute; one value is kept as a single value.
		/// </summary>
		public virtual void SetValues(string name, ObjectList3 values)
		{
			if (values == null)
			{
				ObjectList3 names = new ObjectList3();
				names.Add(name);
				attrs.RemoveNames(names);
			}
			else if (values.Size() == 1)
			{
				attrs.SetValue(name, values.Get(0));
			}
			else
			{
				attrs.SetValue(name, new ObjectList3(values));
			}
		}

		public virtual void AppendAttr(string name, string value)
		{
			AppendAttribute(name, value);
		}

		/// <summary>
		/// Adds a value after those the attribute has.
		/// </summary>
		public virtual void AppendAttribute(string name, string value)
		{
			attrs.AddValue(name, value);
		}

		public void AppendValue(string name, string value)
		{
			AppendAttr(name, value);
		}

		public void Add(string name, string value)
		{
			AppendAttr(name, value);
		}

		public virtual void ClearAttr(string name)
		{
			ClearAttribute(name);
		}

		/// <summary>
		/// A null name clears every value (the names stay); "*" drops every attribute, leaving the
		/// name index an indexed item was given (shared by the rows of a reply) as it was;
		/// otherwise the attributes whose names match the pattern are removed.
		/// </summary>
		public virtual void ClearAttribute(string name)
		{
			if (name != null && name.Equals("*"))
			{
				attrs = new MirorelAttributes(attrs.IsCaseSensitive(), new PropertyMap(), new ObjectList3(), attrs.GetPrefixes());
				return;
			}
			attrs.RemoveNames(name == null ? null : ListAttrs(name, false));
		}

		public void Remove(string name)
		{
			ClearAttr(name);
		}

		public void Clear(string name)
		{
			ClearAttr(name);
		}

		// Namespaces.

		public virtual PropertyMap CreateValueMap()
		{
			return CreateCollection();
		}

		public virtual PropertyMap CreateCollection()
		{
			return new PropertyMap();
		}

		public PropertyMap GetNamespaces()
		{
			if (namespaces == null)
			{
				namespaces = CreateValueMap();
			}
			return namespaces;
		}

		public virtual void ResetAttr(string prefix, string uri)
		{
			ClearValue(prefix, uri);
		}

		/// <summary>
		/// Declares the namespace URI of a prefix.
		/// </summary>
		public virtual void ClearValue(string prefix, string uri)
		{
			GetNamespaces().Put(prefix, uri);
		}

		public virtual void ApplyAttr(string prefix, string uri)
		{
			RemoveValue(prefix, uri);
		}

		/// <summary>
		/// Drops the declaration of a prefix.
		/// </summary>
		public virtual void RemoveValue(string prefix, string uri)
		{
			GetNamespaces().Remove(prefix);
		}

		public virtual string GetAttrDefault(string prefix)
		{
			return GetRawValue(prefix);
		}

		/// <summary>
		/// The namespace URI declared for a prefix, or null.
		/// </summary>
		public virtual string GetRawValue(string prefix)
		{
			return (string)GetNamespaces().Get(prefix);
		}

		public string GetNamespaceUri(string prefix)
		{
			return GetAttrDefault(prefix);
		}

		/// <summary>
		/// The prefixes under which a name without one is also looked up.
		/// </summary>
		public ObjectList3 GetPrefixes()
		{
			return attrs.GetPrefixes();
		}

		public void SetPrefixes(ObjectList3 prefixes)
		{
			attrs.SetPrefixes(prefixes);
		}

		/// <summary>
		/// Makes prefix the first one tried for names without a prefix.
		/// </summary>
		public void MovePrefixFirst(string prefix)
		{
			ObjectList3 prefixes = attrs.GetPrefixes();
			prefixes.Remove(prefix);
			prefixes.Insert(0, prefix);
		}

		// The storage, read by slot index.

		public MirorelAttributes GetAttrs()
		{
			return attrs;
		}

		/// <summary>
		/// Takes a copy of the given attributes.
		/// </summary>
		public void SetAttrs(MirorelAttributes source)
		{
			attrs = MirorelAttributes.Duplicate(source);
		}

		public PropertyMap GetNameIndex()
		{
			return attrs.GetAttributes();
		}

		public void SetNameIndex(PropertyMap names)
		{
			attrs.SetAttributes(names);
		}

		public ObjectList3 GetSlotValues()
		{
			return attrs.GetValues();
		}

		public void SetSlotValues(ObjectList3 values)
		{
			attrs.SetValues(values);
		}

		public int IndexOfAttr(string name)
		{
			return attrs.FindIndex(name);
		}

		public string GetFirstValueAt(int index)
		{
			return attrs.GetStringAt(index, 0);
		}

		public string GetStringAt(int index, int position)
		{
			return attrs.GetStringAt(index, position);
		}

		public int GetValueCountAt(int index)
		{
			object value = attrs.GetValueAt(index);
			if (value is ObjectList3)
			{
				return ((ObjectList3)value).Size();
			}
			return value == null ? 0 : 1;
		}

		public void SetValueAt(int index, string value)
		{
			attrs.SetValueAt(value, index);
		}

		/// <summary>
		/// Sets the value at position (from 0) of the attribute.
		/// </summary>
		public void SetValueAtPosition(string name, string value, int position)
		{
			attrs.SetIndexed(name, value, position);
		}

		public void SetValueAtPosition(int index, string value, int position)
		{
			object current = attrs.GetValueAt(index);
			if (position == 0 && !(current is ObjectList3))
			{
				attrs.SetValueAt(value, index);
				return;
			}
			ObjectList3 list = current as ObjectList3;
			if (list == null)
			{
				list = new ObjectList3();
				list.Add(current);
			}
			while (list.Size() <= position)
			{
				list.Add(null);
			}
			list.Set(position, value);
			attrs.SetValueAt(list, index);
		}

		// Flags.

		public bool IsIndexed()
		{
			return indexed;
		}

		public void SetCaseSensitive(bool caseSensitive)
		{
			attrs.SetCaseSensitive(caseSensitive);
		}

		public bool IsCaseSensitive()
		{
			return attrs.IsCaseSensitive();
		}

		public void SetStrictFlag(bool value)
		{
			strict = value;
		}

		public bool GetStrictFlag()
		{
			return strict;
		}

		/// <summary>
		/// Splits name#n into name and n (0 when there is no #n).
		/// </summary>
		private static string SplitPosition(string name, out int position)
		{
			position = 0;
			int mark = name == null ? -1 : name.LastIndexOf('#');
			if (mark > 0 && mark < name.Length - 1 && int.TryParse(name.Substring(mark + 1), out position) && position > 0)
			{
				return name.Substring(0, mark);
			}
			position = 0;
			return name;
		}
	}
}

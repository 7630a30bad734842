/*
 * Flattens each item's XML into columns keyed by a path built alongside the parse, with keys
 * optionally renamed through mapped filter paths. SetFilterPaths scans the mappings once to set
 * HasIndexedPaths, HasIndexedKeys and HasFirstIndexAlias and to build FirstIndexAliases. During
 * parsing, OnElementStart and OnElementEnd push and pop segments of Path2, adding an occurrence
 * index after repeated parents. EmitAttributes, EmitValueAt and EmitAttribute then turn that key
 * into columns. The flags decide whether a value goes to a mapped column, a raw column or back to
 * the base class.
 */
namespace App.Messaging
{
	internal class FlattenXmlStream : XmlStream
	{
		protected internal bool HasIndexedPaths;
		protected internal bool HasFirstIndexAlias;
		protected internal bool HasIndexedKeys;
		/// <summary>
		/// Key path for the current element; it can hold occurrence indexes that Path lacks.
		/// </summary>
		protected internal TextBuilder Path2;

		/// <summary>
		/// Length of Path2 before each pushed segment, so that PopSegment can cut back one level;
		/// it holds 64 levels.
		/// </summary>
		private int[] offsets;
		private int depth;
		/// <summary>
		/// Maps a key with all of its [0] indexes removed to the mapped key, so the first
		/// occurrence can be found by its plain path.
		/// </summary>
		protected internal KeyValueMap<string, string> FirstIndexAliases;
		/// <summary>
		/// Parent element path, taken before base.OnElementStart extends Path.
		/// </summary>
		protected internal string CurrentName;
		private bool elementStarted;
		private new ItemList<string> LowerValues;
		private ItemList<string> ExtraValues;

		public FlattenXmlStream(RequestContext3 context) : base(context)
		{
			Path2 = new TextBuilder();
			offsets = new int[64];
			depth = -1;
			FirstIndexAliases = new KeyValueMap<string, string>();
			CurrentName = "";
			LowerValues = new ItemList<string>();
			ExtraValues = new ItemList<string>();
		}

		public override void SetFilterPaths(PropertyMap map)
		{
			ApplyFilter(map, false);
			if (this.HasMappings)
			{
				IReadable keys = Mappings.GetKeys();
				while (keys.HasValue())
				{
					string key = (string) keys.GetValueObject();
					string attribute = "";
					// An '@' at position 0 is not split off. Otherwise the part from '@' on is set
					// aside and reattached to both the alias and the key.
					int at = key.IndexOf('@');
					if (at > 0)
					{
						attribute = StringHelper.Substring(key, at);
						key = StringHelper.Substring(key, 0, at);
					}
					if (!this.HasIndexedKeys && key.EndsWith("]"))
					{
						this.HasIndexedKeys = true;
					}
					if (key.IndexOf('[') > 0)
					{
						HasIndexedPaths = true;
						// True when "[0]" appears before the last three characters, and also when
						// it is absent, in which case the alias equals the key. Example: a[0]/b[0]
						// gives alias a/b for key a[0]/b, while a/b[0] gets no alias.
						if (key.IndexOf("[0]") < key.Length - 3)
						{
							HasFirstIndexAlias = true;
							string alias = StringUtil.Replace(key, "[0]", "");
							if (key.EndsWith("[0]"))
							{
								key = StringHelper.Substring(key, 0, key.Length - 3);
							}
							FirstIndexAliases.Put(alias + attribute, key + attribute);
						}
					}
				}
			}
		}

		public override void OnElementStart(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			// Cleared before the base call, so any EmitAttributes call made while
			// base.OnElementStart runs returns at once. Attributes are emitted once, below, after
			// Path2 has been updated.
			this.elementStarted = false;
			CurrentName = Path.ToString();
			base.OnElementStart(namespaceUri, localName, qualifiedName, isEmpty);
			if (!Writer.IsInNestedNode())
			{
				return;
			}
			try
			{
				if (Path2.Length > Writer.GetCurrentPath().Length)
				{
					// When the parent is a known path whose count is above zero, that count goes
					// into the key. Example: a count of 1 makes the segment for child c read [1]/c
					// after the parent's key.
					if (PathStack.CountAt(PathStack.Depth() - 2) > 0 && CurrentName.Length > Writer.GetCurrentPath().Length && KnownPaths.ContainsKey(CurrentName))
					{
						PushSegment("[" + PathStack.CountAt(PathStack.Depth() - 2) + "]/" + localName);
					}
					else
					{
						PushSegment("/" + localName);
					}
				}
				else
				{
					// Otherwise the element is an item root, so Path2 is rebuilt from the full
					// Path.
					depth = -1;
					Path2.SetLength(0);
					PushSegment(Path.ToString());
				}
				this.elementStarted = true;
				EmitAttributes();
			}
			catch (System.Exception ex)
			{
				this.Error = ex;
			}
		}

		public override void OnElementEnd(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			try
			{
				// The segment is popped only after base handles the end, so any value emitted then
				// still uses this element's key.
				base.OnElementEnd(namespaceUri, localName, qualifiedName, isEmpty);
				PopSegment();
			}
			catch (System.Exception ex)
			{
				this.Error = ex;
			}
		}

		protected internal override void EmitAttributes()
		{
			if (!this.elementStarted)
			{
				return;
			}
			int count = Parser.GetAttributeCount();
			for (int index = 0; index < count; index++)
			{
				string key;
				// Uses the same index rule for attributes, giving keys of the form path[n]@name.
				if (PathStack.CurrentCount() > 0 && Path.Length > Writer.GetCurrentPath().Length && KnownPaths.ContainsKey(Path.ToString()))
				{
					key = Path2.ToString() + "[" + PathStack.CurrentCount() + "]@" + Parser.GetAttributeLocalName(index);
				}
				else
				{
					key = Path2.ToString() + "@" + Parser.GetAttributeLocalName(index);
				}
				EmitAttribute(key, Parser.GetAttributeLocalName(index), Parser.GetAttributeValue(index));
			}
		}

		protected internal override void EmitItem(string value)
		{
			EmitValueAt(value, false);
		}

		protected internal override void EmitValueAt(string value, bool indexedOnly)
		{
			string key = Path2.ToString();
			// The alias is applied first, so the lookups below use the mapped key.
			if (HasFirstIndexAlias && FirstIndexAliases.ContainsKey(key))
			{
				key = FirstIndexAliases.Get(key);
			}
			// Indexed keys are tried with the current count appended, so a/b becomes a/b[2] when
			// the count is 2; callers passing indexedOnly stop after this step.
			if (this.HasIndexedKeys)
			{
				string indexedKey = key + "[" + PathStack.CurrentCount() + "]";
				if (Mappings.ContainsKey(indexedKey))
				{
					Writer.AddColumnWithPrefix(indexedKey, (string) Mappings.Get(indexedKey), OmitValue ? null : Buffer.ToString());
				}
			}
			if (indexedOnly)
			{
				return;
			}
			// Only one branch runs. A mapped key goes to its mapped column, and also to base when
			// it carries an index; an unmapped value inside an item becomes a raw column;
			// otherwise base handles it when any mappings exist.
			if (HasIndexedPaths && Mappings.ContainsKey(key))
			{
				Writer.AddColumnWithPrefix(key, (string) Mappings.Get(key), OmitValue ? null : Buffer.ToString());
				if (key.IndexOf("[") > 0)
				{
					base.EmitValueAt(value, true);
				}
			}
			else if (EmitValues && Writer.IsInNestedNode())
			{
				Writer.AddColumn(key, OmitValue ? null : Buffer.ToString());
			}
			else if (this.HasMappings)
			{
				base.EmitValueAt(value, true);
			}
		}

		protected internal override void EmitAttribute(string key, string name, string value)
		{
			if (HasFirstIndexAlias && FirstIndexAliases.ContainsKey(key))
			{
				key = FirstIndexAliases.Get(key);
			}
			if (this.HasIndexedKeys)
			{
				// The count goes in before the last '@', so a/b@id with a count of 1 becomes
				// a/b[1]@id.
				string indexedKey = StringHelper.Substring(key, 0, key.LastIndexOf('@')) + "[" + PathStack.CurrentCount() + "]@" + name;
				if (Mappings.ContainsKey(indexedKey))
				{
					Writer.AddColumnWithPrefix(indexedKey, (string) Mappings.Get(indexedKey), value);
				}
			}
			if (HasIndexedPaths && Mappings.ContainsKey(key))
			{
				Writer.AddColumnWithPrefix(key, (string) Mappings.Get(key), value);
				if (key.IndexOf("[") > 0)
				{
					base.EmitAttributeValue(Path.ToString() + "@" + name, name, value, true);
				}
			}
			else if (EmitValues && Writer.IsInNestedNode())
			{
				Writer.AddColumn(key, value);
			}
			else if (this.HasMappings)
			{
				base.EmitAttributeValue(Path.ToString() + "@" + name, name, value, true);
			}
		}

		private void PushSegment(string segment)
		{
			depth++;
			offsets[depth] = Path2.Length;
			Path2.Append(segment);
		}

		private void PopSegment()
		{
			// Popping with nothing pushed leaves Path2 unchanged.
			if (depth < 0)
			{
				return;
			}
			Path2.SetLength(offsets[depth]);
			depth--;
		}
	}
}

/*
 * Buffers each item's XML in a tree of XmlTreeBuilder nodes while parsing and writes columns only
 * when that buffer is flushed. OnElementStart and OnElementEnd grow the tree under CurrentNode.
 * FlushItems counts finished items, and FlushPending writes them once FlushThreshold is reached at
 * the root, or when CompleteFlush forces it. FlushNode and WalkNode turn each buffered node into
 * columns through SetValue, indexing or joining repeated elements and recording the keys they
 * aggregate. The Emit overrides are empty, so nothing is written while the document is parsed.
 */
namespace App.Messaging
{
	internal class AggregateXmlStream : XmlStream
	{
		/// <summary>
		/// Zero turns off per-occurrence indexed columns for repeated elements, a negative value
		/// allows any number of them, and a positive value caps how many occurrences get their own
		/// indexed column.
		/// </summary>
		protected internal int IndexLimit;
		/// <summary>
		/// Items finished since the last write; reset to zero each time FlushPending writes.
		/// </summary>
		protected internal int PendingCount;

		/// <summary>
		/// Only repeated elements walked at a depth below this value get indexed columns, so with 1
		/// a repeat nested inside an indexed repeat is joined but not indexed.
		/// </summary>
		private int maxRepeatDepth = 1;
		/// <summary>
		/// When false, single and repeated elements are written as their first value instead of
		/// being expanded into child columns.
		/// </summary>
		protected internal bool KeepValues = true;
		protected internal int FlushThreshold = 100;
		protected internal XmlNodeStack Collector = new XmlNodeStack();
		protected internal TextBuilder Buffer2 = new TextBuilder();
		private bool joinLines = true;
		protected internal XmlTreeBuilder CurrentNode = new XmlTreeBuilder(true);
		/// <summary>
		/// Used as a set of aggregated keys; the stored values are always empty strings.
		/// </summary>
		private KeyValueMap<string, string> aggregatedKeys = new KeyValueMap<string, string>();

		public AggregateXmlStream(RequestContext3 context) : base(context)
		{
			Writer.SetRecordSourceMap(true);
		}

		public override void CompleteFlush()
		{
			// A rooted stream still inside an item has CurrentNode on that item, so it steps up to
			// the parent before the forced flush writes the parent's children.
			if (HasRootItem && Writer.IsInNestedNode() && CurrentNode.GetParent() != null)
			{
				CurrentNode = CurrentNode.GetParent();
			}
			FlushPending(true);
			CurrentNode.ClearAll();
			base.CompleteFlush();
		}

		public override KeyValueMap<string, string> FlattenResults()
		{
			return Writer.GetPathByColumn();
		}

		public override KeyValueMap<string, string> AggregateResults()
		{
			return aggregatedKeys;
		}

		public void SetIndexLimit(int limit)
		{
			IndexLimit = limit;
		}

		public void SetKeepValues(bool keep)
		{
			KeepValues = keep;
		}

		public void SetJoinLines(bool join)
		{
			joinLines = join;
			CurrentNode.SetEncodeOutput(join);
			Collector.SetEncodeOutput(join);
		}

		public void SetFlushThreshold(int threshold)
		{
			FlushThreshold = threshold;
		}

		public override void SetFilterPaths(PropertyMap map)
		{
			// Filter maps are not supported by this stream, and any call throws.
			throw new MirorelException("XmlStreamFlatten", "ElementMap is not available here.  Please use XmlStream, XmlStreamIndexed or XmlStreamAggregates");
		}

		public override void OnElementStart(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.Error != null)
			{
				return;
			}
			// With a root item, a "/" node is added at the top-level element so that items become
			// its children.
			if (HasRootItem && !Writer.IsInNestedNode() && Path.Length == 0)
			{
				CurrentNode = CurrentNode.AddChild("/", "");
			}
			base.OnElementStart(namespaceUri, localName, qualifiedName, isEmpty);
			if (!Writer.IsInNestedNode())
			{
				return;
			}
			try
			{
				// A path as long as the item path marks an item root, which gets its own child
				// node; deeper elements are recorded inside the current item node.
				if (Path.Length == Writer.GetCurrentPath().Length)
				{
					CurrentNode = CurrentNode.AddChild(Path.ToString(), localName);
				}
				else
				{
					CurrentNode.PushElement(Path.ToString(), localName);
				}
				if (ExpandAttributes)
				{
					for (int count = Parser.GetAttributeCount(), index = 0; index < count; index++)
					{
						CurrentNode.AddAttribute(Parser.GetAttributeLocalName(index), Parser.GetAttributeValue(index));
					}
				}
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
				if (Writer.IsInNestedNode())
				{
					// The element's collected text is stored under its full path before base
					// handles the end, and closing an item root returns CurrentNode to its parent.
					CurrentNode.AddText(Path.ToString(), Buffer.ToString());
					if (Path.Length == Writer.GetCurrentPath().Length)
					{
						CurrentNode = CurrentNode.GetParent();
					}
				}
				base.OnElementEnd(namespaceUri, localName, qualifiedName, isEmpty);
			}
			catch (System.Exception ex)
			{
				this.Error = ex;
			}
		}

		protected internal override void FlushItems()
		{
			PendingCount++;
			FlushPending(false);
		}

		protected internal virtual void FlushPending(bool force)
		{
			// A flush that is not forced happens only at the top of the tree, so an item is never
			// written while its parent node is open. Example: with FlushThreshold 100, the
			// hundredth finished item writes all buffered children and resets the node.
			if (force || (PendingCount >= FlushThreshold && CurrentNode.GetParent() == null))
			{
				PendingCount = 0;
				ItemList2<XmlTreeBuilder> children = CurrentNode.GetChildren();
				for (int index = 0; index < children.Size(); index++)
				{
					FlushNode(children.Get(index));
				}
				CurrentNode.Reset();
			}
		}

		protected internal virtual void FlushNode(XmlTreeBuilder node)
		{
			// Each node is written inside its own Writer node in this order: root attributes,
			// elements, joined repeated values, then child nodes recursively. base.FlushItems runs
			// once per node, after ExitNode.
			Writer.EnterNode(node.GetName());
			KeyValueMap<string, int> indexes = node.GetIndexes();
			KeyValueMap<string, int> counters = new KeyValueMap<string, int>();
			KeyValueMap<string, TextBuilder> joined = new KeyValueMap<string, TextBuilder>();
			WriteAttributes(node.GetName(), node.GetRootElement());
			for (int index = 0; index < node.GetElementCount(); index++)
			{
				WalkNode(node.GetElementAt(index), indexes, counters, joined, 0);
			}
			// Joined texts are written after the walk so that each key carries every occurrence of
			// a repeated element in one value.
			if (joined.GetCount() > 0)
			{
				IReadable keys = joined.GetKeys();
				while (keys.HasValue())
				{
					string key = (string) keys.GetValueObject();
					SetValue(key, (joined.Get(key)).ToString());
				}
			}
			ItemList2<XmlTreeBuilder> children = node.GetChildren();
			for (int index = 0; index < children.Size(); index++)
			{
				FlushNode(children.Get(index));
			}
			Writer.ExitNode();
			base.FlushItems();
		}

		private void WalkNode(XmlElementPath element, KeyValueMap<string, int> indexes, KeyValueMap<string, int> counters, KeyValueMap<string, TextBuilder> joined, int depth)
		{
			WalkNode(element.GetName(), element, indexes, counters, joined, depth);
		}

		protected internal virtual void WalkNode(string path, XmlElementPath element, KeyValueMap<string, int> indexes, KeyValueMap<string, int> counters, KeyValueMap<string, TextBuilder> joined, int depth)
		{
			// kind is -1 when the element name has no entry in indexes.
			int kind = indexes.ContainsKey(element.GetName()) ? indexes.Get(element.GetName()) : -1;
			if (kind == XmlTreeBuilder.Absent)
			{
				SetValue(path, element.GetFirstValue());
				WriteAttributes(path, element);
				return;
			}
			if (kind == XmlTreeBuilder.Single)
			{
				if (KeepValues)
				{
					WriteAttributes(path, element);
					ItemList2<XmlElementPath> children = element.GetChildren();
					foreach (XmlElementPath child in children)
					{
						WalkNode(path + "/" + child.GetLocalName(), child, indexes, counters, joined, depth);
					}
				}
				else
				{
					aggregatedKeys.Put(path, "");
					SetValue(path, element.GetFirstValue());
					return;
				}
			}
			else if (kind == XmlTreeBuilder.Repeated)
			{
				aggregatedKeys.Put(path, "");
				if (!joined.ContainsKey(path))
				{
					joined.Put(path, new TextBuilder());
				}
				TextBuilder text = joined.Get(path);
				// Example: values x, y and z under one repeated path become "x\r\ny\r\nz" when
				// joinLines is on, or "xyz" when it is off.
				if (joinLines && text.Length > 0)
				{
					text.Append("\r\n");
				}
				text.Append(element.GetFirstValue());
				// Counters start at 0 for each path. Example: with IndexLimit 2 and three
				// occurrences of a/b, counts run 0, 1, 2, so only a/b[0] and a/b[1] get their own
				// columns, while all three stay joined under a/b.
				if (HasIndexLimit() && depth < maxRepeatDepth)
				{
					int count = 0;
					if (!counters.ContainsKey(path))
					{
						counters.Put(path, count);
					}
					else
					{
						count = counters.Get(path) + 1;
						counters.Put(path, count);
					}
					if (IndexLimit < 0 || count < IndexLimit)
					{
						path = path + "[" + count + "]";
						ItemList2<XmlElementPath> children = element.GetChildren();
						// A leaf occurrence writes its first stored value and its attributes under
						// the indexed path, then stops.
						if (children.Size() == 0)
						{
							SetValue(path, element.GetValues().Get(0));
							WriteAttributes(path, element);
							return;
						}
						if (!KeepValues)
						{
							aggregatedKeys.Put(path, "");
							SetValue(path, element.GetFirstValue());
							return;
						}
						WriteAttributes(path, element);
						foreach (XmlElementPath child in children)
						{
							WalkNode(path + "/" + child.GetLocalName(), child, indexes, counters, joined, depth + 1);
						}
					}
				}
			}
		}

		/// <summary>
		/// Output during parsing is suppressed here; all columns come from SetValue at flush time.
		/// </summary>
		protected internal override void EmitAttributes()
		{
		}

		protected internal override void EmitItem(string value)
		{
		}

		protected internal override void EmitAttributeValue(string path, string name, string value, bool indexed)
		{
		}

		protected internal virtual void OnValue(string path, string value)
		{
		}

		/// <summary>
		/// Every column this stream writes passes through here, so overriding it redirects all of
		/// its output.
		/// </summary>
		protected internal virtual void SetValue(string key, string value)
		{
			Writer.AddColumn(key, value);
		}

		protected internal void WriteAttributes(string path, XmlElementPath element)
		{
			if (!ExpandAttributes)
			{
				return;
			}
			int count = element.GetAttributeNames().Size();
			for (int index = 0; index < count; index++)
			{
				SetValue(path + "@" + element.GetAttributeNames().Get(index), element.GetAttributeValues().Get(index));
			}
		}

		private bool HasIndexLimit()
		{
			return IndexLimit != 0;
		}
	}
}

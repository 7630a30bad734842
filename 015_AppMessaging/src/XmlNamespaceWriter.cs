/*
 * Filters the base writer's parse events so only chosen parts of a document pass through; the
 * parts are picked by comma-separated path expressions. Each element start pushes a NamespaceScope
 * frame built from that element's attributes. It then advances every XmlPathMatcher against that
 * frame and its parent, and records the first matched source path. The element end pops the frame
 * and clears the record when the popped frame was the one that matched. matchMode then decides,
 * per event, whether the event reaches DispatchBase. Namespace lookups walk the frame stack from
 * the top down, so inner declarations hide outer ones.
 */
namespace App.Messaging
{
	internal class XmlNamespaceWriter : XmlStreamWriter
	{
		public XmlNamespaceWriter(object owner, object context)
			: base(owner, context)
		{
			this.frames = new ObjectList();
			this.matchers = new ObjectList();
			this.matchedNamespace = new ByteBuffer2();
			try
			{
				// FlushDocument is virtual, so this reset also runs through the base constructor.
				// Calling it again here leaves matchMode at 0. A CodedException from the reset is
				// dropped so that construction still completes.
				FlushDocument();
			}
			catch (CodedException)
			{
			}
		}

		/// <summary>
		/// Joins the matchers' source paths with commas in the shared ResultBuffer, giving an empty
		/// string when there are no matchers. The returned string is taken before any later call
		/// reuses the buffer.
		/// </summary>
		public string IsCallbackMode()
		{
			this.ResultBuffer.Clear();
			for (int index = 0; index < this.matchers.Size(); index++)
			{
				XmlPathMatcher matcher = (XmlPathMatcher)this.matchers.Get(index);
				if (this.ResultBuffer.Length() > 0)
				{
					this.ResultBuffer.Append(",");
				}
				this.ResultBuffer.Append(matcher.GetSourcePath());
			}
			return this.ResultBuffer.GetString();
		}

		public string GetMatchedNamespace()
		{
			return this.matchedNamespace.GetString();
		}

		public int IsPreserveWhitespace()
		{
			return this.matchMode;
		}

		/// <summary>
		/// Splits paths on commas and replaces all existing matchers with one parsed matcher per
		/// item; for example "a/b,c" yields two matchers. Open frames and matchedNamespace are left
		/// as they are.
		/// </summary>
		public void DeleteFileSafely(string paths)
		{
			StringList items = new StringList();
			this.TokenizeIntoList(paths, ",", items);
			this.matchers.Clear();
			for (int index = 0; index < items.Size(); index++)
			{
				XmlPathMatcher matcher = new XmlPathMatcher();
				matcher.ParsePath(items.Get(index));
				this.matchers.Add(matcher);
			}
		}

		public void SetMatchMode(int mode)
		{
			this.matchMode = mode;
		}

		public int GetStringProcessingMode()
		{
			// The frame count equals the number of currently open elements.
			return this.frames.Size();
		}

		public string NoOpText(string prefix)
		{
			this.ResultBuffer.Clear();
			if (this.frames.Size() > 0)
			{
				// Searches only the innermost frame's non-xmlns attributes, which InitializeFrame
				// stored via AddExtraNamespace. The result is empty when no element is open.
				this.GetTopFrame().TryGetExtraNamespace(prefix, this.ResultBuffer);
			}
			return this.ResultBuffer.GetString();
		}

		public string FindNamespaceInFrames(string prefix, bool includeTop)
		{
			this.ResultBuffer.Clear();
			// The search starts at the top frame, or one below it when includeTop is false, and
			// returns the first hit, so the innermost declaration wins. With a single frame and
			// includeTop false the start index is -1, the loop is skipped, and the result is
			// empty.
			for (int index = includeTop ? this.frames.Size() - 1 : this.frames.Size() - 2; index >= 0; index--)
			{
				if (((NamespaceScope)this.frames.Get(index)).TryGetNamespace(prefix, this.ResultBuffer))
				{
					return this.ResultBuffer.GetString();
				}
			}
			return this.ResultBuffer.GetString();
		}

		public string FindNamespaceFromFrame(string prefix, int start)
		{
			this.ResultBuffer.Clear();
			for (int index = start; index >= 0; index--)
			{
				if (((NamespaceScope)this.frames.Get(index)).TryGetNamespace(prefix, this.ResultBuffer))
				{
					return this.ResultBuffer.GetString();
				}
			}
			return this.ResultBuffer.GetString();
		}

		public void AppendFrameNamespaces(StringList target)
		{
			// Starting one below the top leaves out the current element's own declarations. Outer
			// frames are then appended innermost first.
			for (int index = this.frames.Size() - 2; index >= 0; index--)
			{
				((NamespaceScope)this.frames.Get(index)).CopyNamespacesFiltered(target, true);
			}
		}

		public NamespaceScope GetTopFrame()
		{
			if (this.frames.Size() == 0)
			{
				return null;
			}
			return (NamespaceScope)this.frames.LastItem();
		}

		public NamespaceScope GetFrame(int index)
		{
			if (this.frames.Size() == 0)
			{
				return null;
			}
			return (NamespaceScope)this.frames.Get(index);
		}

		public bool IsNamespaceMatch(string qualifiedName, string localName, string namespaceUri)
		{
			ByteBuffer2 prefixed = new ByteBuffer2();
			ByteBuffer2 local = new ByteBuffer2();
			ByteBuffer2 prefix = new ByteBuffer2();
			// For "p:item" the prefix is "p" and the local part is "item". The prefix, or "" when
			// there is none, is resolved through every frame including the top. The match holds
			// when the local part equals localName and the resolved namespace contains
			// namespaceUri.
			base.SplitQualifiedName(qualifiedName, prefix, local);
			if (prefix.Length() > 0)
			{
				prefixed.Set("");
				prefixed.Append(prefix.GetString());
			}
			else
			{
				prefixed.Set("");
			}
			return local.EqualsString(localName) && this.ContainsText(this.FindNamespaceInFrames(prefixed.GetString(), true), namespaceUri);
		}

		public override void FlushDocument()
		{
			base.FlushDocument();
			// Only the mode is reset; matchers and open frames stay.
			this.matchMode = 0;
		}

		private void CollectAttributes(StringList names, StringList values)
		{
			for (int count = this.Attributes.Size(), index = 0; index < count; index++)
			{
				ByteBuffer2 name = new ByteBuffer2();
				XmlAttribute2 attribute = (XmlAttribute2)this.Attributes.Get(index);
				string prefix = attribute.GetPrefix();
				string localName = attribute.GetLocalName();
				string value = attribute.GetRawValue();
				// Rebuilds "prefix:local" names in attribute order; for example, prefix "xmlns"
				// with local "a" gives "xmlns:a". Raw values are kept at the same index in values.
				name.Set(prefix);
				if (name.Length() > 0)
				{
					name.Append(":");
				}
				name.Append(localName);
				names.Append(name.GetString());
				values.Append(value);
			}
		}

		private void InitializeFrame(NamespaceScope scope, string elementName)
		{
			StringList names = new StringList();
			StringList values = new StringList();
			scope.SetElementName(elementName);
			this.CollectAttributes(names, values);
			for (int index = 0; index < names.Size(); index++)
			{
				string name = names.Get(index);
				string value = values.Get(index);
				// Any name containing "xmlns", whether bare or prefixed, goes to the scope's
				// namespace table. Every other attribute goes to the extra table that NoOpText
				// searches.
				if (this.BufferContains(name, "xmlns"))
				{
					scope.AddNamespace(name, value);
				}
				else
				{
					scope.AddExtraNamespace(name, value);
				}
			}
		}

		private bool UpdateMatches(NamespaceScope scope)
		{
			for (int index = 0; index < this.matchers.Size(); index++)
			{
				// The new frame is already pushed, so the parent sits at size-2. The parent is
				// null for the root element.
				NamespaceScope parent = (this.frames.Size() < 2) ? null : ((NamespaceScope)this.frames.Get(this.frames.Size() - 2));
				((XmlPathMatcher)this.matchers.Get(index)).AdvanceMatches(parent, scope);
			}
			// While a match is open, matchers still advance but no new match is recorded, so a
			// nested match cannot overwrite the outer source path.
			if (this.matchedNamespace.Length() > 0)
			{
				return false;
			}
			for (int index = 0; index < this.matchers.Size(); index++)
			{
				XmlPathMatcher matcher = (XmlPathMatcher)this.matchers.Get(index);
				// The first matcher in list order wins.
				if (matcher.IsMatch(scope))
				{
					this.matchedNamespace.Set(matcher.GetSourcePath());
					return true;
				}
			}
			return false;
		}

		private bool IsSuppressed()
		{
			// Nothing is suppressed without matchers. Mode 2 passes everything, mode 1 drops
			// events inside a matched element, and mode 0 keeps only those inside one. Any other
			// value passes everything.
			if (this.matchers.Size() > 0)
			{
				switch (this.matchMode)
				{
				case 2:
					return false;
				case 1:
					return this.matchedNamespace.Length() > 0;
				case 0:
					return this.matchedNamespace.Length() == 0;
				}
			}
			return false;
		}

		protected internal override void Dispatch(int eventType, string token, string text, string name, string extra)
		{
			if (eventType == 1)
			{
				// The frame is pushed before UpdateMatches, which expects it to be last with its
				// parent just below it. Because the suppression check runs after the match update,
				// a matched element's own start tag counts as inside the match.
				NamespaceScope scope = new NamespaceScope();
				this.frames.Add(scope);
				NamespaceScope top = this.GetTopFrame();
				this.InitializeFrame(top, name);
				if (this.UpdateMatches(top))
				{
					// This flag tells the matching end event to close the match.
					top.SetEnabled(true);
				}
				if (!this.IsSuppressed())
				{
					this.DispatchBase(eventType, token, text, name, extra);
					return;
				}
			}
			else if (eventType == 2)
			{
				// The end tag is dispatched before the match is cleared. In mode 0 a matched
				// element's closing tag therefore passes, like its start tag.
				if (!this.IsSuppressed())
				{
					this.DispatchBase(eventType, token, text, name, extra);
				}
				if (this.GetTopFrame().IsEnabled())
				{
					this.matchedNamespace.Clear();
				}
				this.frames.RemoveItemAt(this.frames.Size() - 1);
				return;
			}
			else if (!this.IsSuppressed())
			{
				this.DispatchBase(eventType, token, text, name, extra);
			}
		}

		private ObjectList frames;

		private ObjectList matchers;

		/// <summary>
		/// Holds the source path of the match currently open, and is empty when none is open.
		/// </summary>
		private ByteBuffer2 matchedNamespace;

		/// <summary>
		/// Holds 0, 1 or 2, as read by IsSuppressed.
		/// </summary>
		private int matchMode;
	}
}

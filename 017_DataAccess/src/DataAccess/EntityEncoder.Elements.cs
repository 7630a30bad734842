/*
 * Turns text gathered in the shared buffer and state into element, attribute, prefix-mapping,
 * comment, processing-instruction, meta and special-section events. Each handler reads the buffer,
 * fires one event, then clears the buffer for the next token. pendingItems holds the names of open
 * elements, and groupStack holds their prefix mappings. When hasPendingData is set, ActiveCursor
 * builds a TreeNode tree, going down on each start and back up on each end. Attribute and prefix
 * handling in ProcessEntries fills ItemList, and EmitNode then hands that list to the start event.
 */
using System;
using System.Collections;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed partial class EntityEncoder : DataSourceSettings
	{
		private void ReadRecord()
		{
			this.FlushSegment(0);
			state.Name = ValueConverter.GetValueOr<object>(buffer, 113, 'F') as string;
			buffer.SetLength(0);
			state.Text = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0005') as string;
			this.ReleaseStackValues();
			// In namespace mode, the name is pushed so that CloseGroups can check that the end tag
			// matches.
			if (state.IsClosed)
			{
				pendingItems.AddElement(state.Name);
			}
		}

		private void ReadLabel()
		{
			state.Text = ValueConverter.GetValueOr<object>(buffer, 232, 'ß') as string;
			buffer.SetLength(0);
		}

		private void ProcessEntries()
		{
			// A text matching the fixed string declares a prefix, and the buffer holds its URI.
			// Any other text is an ordinary attribute.
			if (state.IsClosed && StringMatcher3.Matches<string, string>(state.Text, ResponseParser.DecodeStringFromTable(7, 851946170, 'ç'), 'ņ', 'Ħ'))
			{
				string prefix = ResponseParser.DecodeStringAlternate(5, 333513047, '¨') as string;
				int colonIndex = Sha256Variant.IndexOfChar<string>(state.Text, ':', 638, 520);
				// A colon at index 0 is not counted, so the default prefix is kept. A colon at
				// index 5 gives a prefix taken from index 6 onward.
				if (colonIndex > 0)
				{
					prefix = MelmeTro.core.j2cs.Converter.GetSubstring(state.Text, colonIndex + 1) as string;
				}
				string uri = ValueConverter.GetValueOr<object>(buffer, 241, 'Æ') as string;
				ConnectionKey key = new ConnectionKey(uri, prefix);
				if (SmpSessionTable.KeysEqual<string, string>(prefix, ResponseParser.DecodeStringFromTable(3, 851946174, 'F'), 'Ɍ', 'Ȣ'))
				{
					state.Mode = key;
				}
				// In strict mode the declaration is also kept in Rows, so it reaches the next
				// TreeNode.
				if (state.IsStrict)
				{
					MelmeTro.core.ValueResultSet.AddValue<object, ArrayList>(Rows, key, 73, 120);
				}
				this.PushVectorIfNeeded(key);
				this.HandleStartPrefixMapping(prefix, uri);
			}
			else
			{
				object entry;
				// If the name cannot be parsed, the attribute falls back to an unqualified name
				// made from the raw text.
				try
				{
					entry = this.ParseAndGetEntry(state.Text);
				}
				catch (ProtocolException)
				{
					entry = new QualifiedName(state.Text);
				}
				AddItem(((QualifiedName)entry).LocalName, ((QualifiedName)entry).NamespaceUri, ((QualifiedName)entry).Prefix, ValueConverter.GetValueOr<object>(buffer, 26, '-'));
			}
			state.Text = ResponseParser.DecodeStringAlternate(8, 333513050, 'õ') as string;
			buffer.SetLength(0);
		}

		private void FlushBuffer()
		{
			buffer.SetLength(0);
			// The buffer is reloaded with the name because EmitNode resets state.Name, and
			// CloseGroups reads the end-tag name from the buffer.
			buffer.Append(state.Name);
			this.EmitNode(isInitialized);
			this.CloseGroups(isInitialized);
		}

		private void EmitNode(bool emptyElement)
		{
			object node;
			if (!state.IsClosed)
			{
				node = new QualifiedName(state.Name);
			}
			else
			{
				node = this.ResolveNode(state.Name);
			}
			// Only a 6-character name that equals the fixed string, ignoring case, sets IsDirty.
			// CloseGroups clears it again.
			if (execmodel.ExistsExecutor.GetLength<string>(state.Name, 'Ś', 'Ů') == 6 && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(state.Name, StringResolver.DecodeString(13L, null, 994126866, 6)))
			{
				state.IsDirty = true;
			}
			this.HandleStartElement(((QualifiedName)node).NamespaceUri, ((QualifiedName)node).LocalName, state.Name, emptyElement);
			if (hasPendingData)
			{
				// The new node keeps the current ItemList, so a fresh list is made afterwards so
				// that it is not shared with the next element.
				ActiveCursor = new TreeNode(ActiveCursor, (QualifiedName)node, ItemList, Rows, state.Version, Position, this, fetchSize);
			}
			ItemList = new JavaVector();
			state.Name = ResponseParser.DecodeStringAlternate(0, 333513042, '¯') as string;
		}

		private void CloseGroups(bool emptyElement)
		{
			this.FlushSegment(0);
			string name = ValueConverter.GetValueOr<object>(buffer, 487, 'ǐ') as string;
			object node;
			if (!state.IsClosed)
			{
				node = new QualifiedName(name);
			}
			else
			{
				node = this.ResolveNode(name);
			}
			if (state.IsDirty && MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(name, StringResolver.DecodeString(1L, null, 994126870, 2)))
			{
				state.IsDirty = false;
			}
			this.HandleEndElement(((QualifiedName)node).NamespaceUri, ((QualifiedName)node).LocalName, name, emptyElement);
			if (hasPendingData && ActiveCursor != null)
			{
				ActiveCursor.rowCount = Position;
				if (!emptyElement)
				{
					// A non-empty element ends at state.Version. An empty element ends where it
					// began.
					ActiveCursor.maxSize = state.Version;
				}
				else
				{
					ActiveCursor.maxSize = ActiveCursor.position;
				}
				// The root has no parent, so the cursor stays on it.
				if (ActiveCursor.GetParent() != null)
				{
					ActiveCursor.GetParent().AttachChild(ActiveCursor);
					ActiveCursor = ActiveCursor.GetParent();
				}
			}
			if (state.IsClosed)
			{
				// A missing or different open name raises ProtocolException 201, which names the
				// end tag.
				if (pendingItems.IsEmpty() || !CbcCipher.ObjectsEqual<object, object>(name, pendingItems.LastElement(), 371, 345))
				{
					throw new ProtocolException(201, QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('á', 4, 1485144059, typeof(MySQL.Core.MySqlExceptions)), name, 461, 475));
				}
				pendingItems.SetSize(pendingItems.Size() - 1);
				this.GetRowCount();
				JavaVector mappings = (JavaVector)groupStack.Get(groupStack.Size() - 1);
				if (mappings != null)
				{
					// Each prefix mapping opened on this element gets a matching end-mapping event
					// before the stack is cleared.
					for (int i = 0; i < mappings.Size(); i++)
					{
						ConnectionKey key = (ConnectionKey)mappings.Get(i);
						this.HandleEndPrefixMapping(key.BuildToken());
					}
				}
				this.ClearStack();
				state.Mode = (ConnectionKey)this.FindMatchingRecord(ResponseParser.DecodeStringAlternate(8, 333513050, 'Ð'));
			}
			buffer.SetLength(0);
		}

		private void WriteTitle()
		{
			this.FlushSegment(0);
			this.HandleComment(ValueConverter.GetValueOr<object>(buffer, 246, 'Á'));
			buffer.SetLength(0);
		}

		private void ParseValues()
		{
			this.FlushSegment(0);
			string text = ValueConverter.GetValueOr<object>(buffer, 289, 'Ė') as string;
			int spaceIndex = Sha256Variant.IndexOfChar<string>(text, ' ', 469, 419);
			// Without a space there are no pairs, and only the raw text is reported. With "a b=c",
			// the pattern runs on "b=c".
			if (spaceIndex > -1)
			{
				string rest = MelmeTro.core.j2cs.Converter.GetSubstring(text, spaceIndex + 1) as string;
				MatchFormatter match = defaultStatus.Match(rest) as MatchFormatter;
				if (match.IsComplete())
				{
					do
					{
						// Group 1 is the key and group 3 is the value. A key matching the fixed
						// string, ignoring case, also replaces the text through SetText.
						string key = (string)match.GetGroupValue(1);
						string value = (string)match.GetGroupValue(3);
						if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(3, 851944725, '\u000F')))
						{
							SetText(value);
						}
						MelmeTro.core.ValueResultSet.AddValue<object, ArrayList>(ItemList, new ConnectionSetting(key, ResponseParser.DecodeStringAlternate(1, 333513043, 'u'), ResponseParser.DecodeStringAlternate(5, 333513047, '\u008F'), value), 553, 536);
					}
					while (match.TryMatchNext());
				}
			}
			this.HandleProcessingInstruction(text);
			// The parsed pairs only exist for the duration of the processing-instruction event.
			ItemList.Clear();
			buffer.SetLength(0);
		}

		private void WriteFooter()
		{
			this.FlushSegment(0);
			this.HandleMeta(ValueConverter.GetValueOr<object>(buffer, 61, '\n'));
			buffer.SetLength(0);
		}

		private void WriteText()
		{
			this.HandleSpecialSection(EvdeFen.Functions.UPPER.Apply<string>(ValueConverter.GetValueOr<object>(buffer, 448, 'Ƿ'), 221, 157), ValueConverter.GetValueOr<object>(state.KeyBuffer, 645, 'ʲ'));
			// KeyBuffer is copied into the open tree node only when the upper-cased section name
			// matches the fixed string.
			if (hasPendingData && SmpSessionTable.KeysEqual<string, string>(ValueConverter.GetValueOr<object>(buffer, 104, '_'), StringResolver.DecodeString(2L, null, 994165585, 6), 'ϔ', 'κ') && ActiveCursor != null)
			{
				ActiveCursor.buffer.Append(state.KeyBuffer);
			}
			buffer.SetLength(0);
			state.KeyBuffer.SetLength(0);
		}

		private QualifiedName ResolveNode(string name)
		{
			object entry = this.FindEntry(name);
			// For a cached name, the prefix is looked up again, and the entry is rebuilt if its
			// URI has changed.
			if (entry as QualifiedName != null)
			{
				string uri = this.ResolveValue(((QualifiedName)entry).Prefix) as string;
				if (!LineDecodingStream.TryMatch<string, string>(uri, ((QualifiedName)entry).NamespaceUri, 25, 49))
				{
					entry = GetOrCreateEntry(name, ((QualifiedName)entry).Prefix, ((QualifiedName)entry).LocalName, uri);
				}
				return entry as QualifiedName;
			}
			int colonIndex = Sha256Variant.IndexOfChar<string>(name, ':', 617, 543);
			// For "a:b", the colon is at 1, so the prefix is "a" and the local name is "b". An
			// index of -1 keeps the whole name as the local name.
			string localName = MelmeTro.core.j2cs.Converter.GetSubstring(name, colonIndex + 1) as string;
			string prefix = ResponseParser.DecodeStringAlternate(4, 333513046, 'I') as string;
			if (colonIndex > 0)
			{
				prefix = MelmeTro.core.j2cs.Converter.GetSubstring(name, 0, colonIndex) as string;
			}
			string prefixUri = this.ResolveValue(prefix) as string;
			return GetOrCreateEntry(name, prefix, localName, prefixUri) as QualifiedName;
		}
	}
}

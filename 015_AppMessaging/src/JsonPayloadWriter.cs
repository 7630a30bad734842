/*
 * Writes a flat list of named values as one JSON object, turning slash-separated names into nested
 * objects and arrays. WriteEntry sorts the list, then for each property OpenPath closes the
 * containers the previous name no longer shares and opens new ones before the value is written.
 * The pendingComma flag, shared by every write method, decides whether a comma precedes the next
 * name, value or container. Names and values are appended as given.
 */
using System;

namespace App.Messaging
{
    internal sealed class JsonPayloadWriter : CloneableBase
	{
		/// <summary>
		/// True after a value or a closed container, so the next item is preceded by a comma;
		/// opening a container or writing a name clears it.
		/// </summary>
		private bool pendingComma;

		private ByteBuffer2 buffer = new ByteBuffer2();

		public void ResetWriter()
		{
			buffer.Clear();
			pendingComma = false;
		}

		public byte[] GetBytes()
		{
			return StringUtil2.GetLatin1Bytes(buffer.GetText());
		}

		public void BeginObject()
		{
			if (pendingComma)
			{
				buffer.AppendChar(',');
			}
			buffer.AppendChar('{');
			pendingComma = false;
		}

		public void EndObject()
		{
			buffer.AppendChar('}');
			pendingComma = true;
		}

		public void BeginArray()
		{
			if (pendingComma)
			{
				buffer.AppendChar(',');
			}
			buffer.AppendChar('[');
			pendingComma = false;
		}

		public void EndArray()
		{
			buffer.AppendChar(']');
			pendingComma = true;
		}

		public void WritePropertyName(string name)
		{
			if (pendingComma)
			{
				buffer.AppendChar(',');
			}
			pendingComma = false;
			buffer.AppendChar('"');
			buffer.Append(name);
			buffer.Append("\":");
		}

		public void WriteStringValue(string value)
		{
			this.WriteValue(value, true);
		}

		public void WriteValue(string value, bool quoted)
		{
			if (pendingComma)
			{
				buffer.AppendChar(',');
			}
			if (quoted)
			{
				buffer.AppendChar('"');
			}
			buffer.Append(value);
			if (quoted)
			{
				buffer.AppendChar('"');
			}
			pendingComma = true;
		}

		public byte[] WriteEntry(ObjectList entries)
		{
			// Example: "Address/City"="X", "Address/Zip"="Y" and "Name"="Z", all quoted, give
			// {"Address":{"City":"X","Zip":"Y"},"Name":"Z"}.
			this.BeginObject();
			if (entries.Count() > 0)
			{
				this.SortByName(entries);
				ObjectList openPath = new ObjectList();
				for (int i = 0; i < entries.Count(); i++)
				{
					PendingProperty property = (PendingProperty)entries.Get(i);
					this.OpenPath(property.Name, openPath);
					// Type codes 0, 1, 3, 4 and 5 are written bare, as numbers or booleans; every
					// other code, such as 2 from GetPrimitiveKind, is quoted.
					switch (property.TypeCode)
					{
					case 0:
					case 1:
					case 3:
					case 4:
					case 5:
						this.WriteValue(property.Value, false);
						break;
					default:
						this.WriteStringValue(property.Value);
						break;
					}
				}
				// Closes whatever is still open except the first segment, which was only a
				// property name inside the root object.
				while (openPath.Count() > 1)
				{
					JsonPathSegment segment = (JsonPathSegment)openPath.Get(openPath.Count() - 1);
					if (segment.IsArray())
					{
						this.EndArray();
					}
					else if (segment.IsObject())
					{
						this.EndObject();
					}
					openPath.RemoveAt(openPath.Count() - 1);
				}
			}
			this.EndObject();
			return this.GetBytes();
		}

		/// <summary>
		/// Bubble sort that moves smaller names forward and stops after a pass with no swap. Equal
		/// names are never swapped, so their order is kept. Sorting keeps names with a common
		/// prefix adjacent, which OpenPath relies on because it only reuses the path shared with
		/// the previous name. The caller's list is reordered in place.
		/// </summary>
		private void SortByName(ObjectList list)
		{
			if (list == null || list.Count() <= 1)
			{
				return;
			}
			int last = list.Count() - 1;
			bool swapped = false;
			int pass = 0;
			for (; pass < last; pass++)
			{
				swapped = false;
				for (int i = last; i > pass; i--)
				{
					string current = ((PendingProperty)list.Get(i)).Name;
					string previous = ((PendingProperty)list.Get(i - 1)).Name;
					if (current.CompareTo(previous) < 0)
					{
						object item = list.Get(i);
						list.RemoveAt(i);
						list.Insert(item, i - 1);
						swapped = true;
					}
				}
				if (!swapped)
				{
					return;
				}
			}
		}

		private void OpenPath(string name, ObjectList openPath)
		{
			if (ClientEngine.IsEmpty(name))
			{
				throw new CodedException(906, "Name cannot be empty.");
			}
			// A leading "/json" in any case is removed by dropping the first five characters, so
			// "/json/Address/City" continues as "/Address/City".
			if (name.ToLower().StartsWith("/json"))
			{
				name = StringUtil2.Substring(name, 5);
			}
			string[] segments = StringUtil2.Split(name, "/");
			int depth = 0;
			// depth becomes the number of leading segments shared, case-insensitively, with the
			// previous property's path.
			while (depth < openPath.Count() && depth < segments.Length && StringUtil.EqualsIgnoreCase(segments[depth], ((JsonPathSegment)openPath.Get(depth)).GetName()))
			{
				depth++;
			}
			while (openPath.Count() > depth)
			{
				JsonPathSegment last = (JsonPathSegment)openPath.Get(openPath.Count() - 1);
				// A popped segment deeper than depth closes the container opened for it. The
				// segment at depth itself is dropped without closing, because the new segment at
				// that depth is written into the same container.
				if (openPath.Count() - depth > 1)
				{
					if (last.IsArray())
					{
						this.EndArray();
					}
					else if (last.IsObject())
					{
						this.EndObject();
					}
				}
				openPath.RemoveAt(openPath.Count() - 1);
			}
			int written = 0;
			for (; depth < segments.Length; depth++)
			{
				JsonPathSegment segment = new JsonPathSegment(segments[depth], segments.Length > 1);
				if (segment.IsArray())
				{
					this.BeginArray();
				}
				else
				{
					// The first new segment goes into the container still open, which is the root
					// or a former sibling's; each later one opens an object before its name.
					if (written > 0)
					{
						this.BeginObject();
					}
					this.WritePropertyName(segment.GetName());
				}
				written++;
				openPath.Add(segment);
			}
		}
	}
}

/*
 * Collects the content of selected elements while the stream parser XmlNavigator2 calls back into
 * this handler. pathBuffer tracks the current element path as "/a/b", with prefixes dropped. When
 * that path matches a registered one, captureBuffer gathers decoded text, decoded binary data and
 * attribute values until the same element ends. The captured string is then appended to a list
 * kept for that path. Exceptions raised while decoding are collected in errorBuffer instead of
 * being thrown.
 */
using System;

namespace App.Messaging {
	internal class XmlStreamHandler : IXmlHandler {
		protected internal bool capturing;
		protected internal XmlNavigator2 request;

		/// <summary>
		/// Registers a path whose content is captured; this is the list that OnElementStart
		/// compares against.
		/// </summary>
		public void AddIgnoredPath(String _path) {
			elementsToSearch.Add(_path);
		}

		/// <summary>
		/// The parser is set to build no DOM and to skip validation. Success means nothing was
		/// added to errorBuffer, which is not cleared between loads.
		/// </summary>
		public bool TryLoad(String _file) {
			request = new XmlNavigator2(this);
			request.SetBuildDom(false);
			request.SetValidate(false);
			request.SetConfig("CacheContent=false");
			request.SetConfig("CheckPendingException=false");
			request.Parse(_file);
			return errorBuffer.Length == 0;
		}

		public String GetErrorText() {
			return errorBuffer.ToString();
		}

		public String GetFirstValue(String _path) {
			return GetValueAt(_path, 0);
		}

		public int GetValueCount(String _path) {
			int i = 0;
			ItemList2<String> results = FindValues(_path);

			if (results != null) {
				i = results.Size();
			}

			return i;
		}

		public String GetValueAt(String _path, int _found) {
			ItemList2<String> results = FindValues(_path);

			if (results != null && _found >= 0 && _found < results.Size()) {
				return results.Get(_found);
			}

			return null;
		}

		/// <summary>
		/// Lookup is by exact key, spelled as the path was built from the document, although
		/// capture start matches case-insensitively.
		/// </summary>
		public ItemList2<String> FindValues(String _path) {
			if (attributes.ContainsKey(_path)) {
				return attributes.Get(_path);
			}

			return null;
		}

		/// <summary>
		/// Prefixes are dropped, so "ns:item" and "item" give the same path. Capture begins at the
		/// first listed path that StringHelper.EqualsIgnoreCase matches.
		/// </summary>
		public virtual void OnElementStart(String _ns, String _local, String _title, bool _empty) {
			_local = StripPrefix(_local);
			pathBuffer.Append("/").Append(_local);
			String currentElement = pathBuffer.ToString();

			foreach (String str in elementsToSearch) {
				if (!capturing && StringHelper.EqualsIgnoreCase(str, currentElement)) {
					capturing = true;
					capturePath = currentElement;
					return;
				}
			}
		}

		public virtual void OnElementEnd(String _ns, String _local, String _title, bool _empty) {
			_local = StripPrefix(_local);

			// Capture ends only at the element that started it, so the text of elements nested
			// inside it is included.
			if (capturing && String.Equals(pathBuffer.ToString(), capturePath)) {
				try {
					String currentElement = pathBuffer.ToString();

					if (attributes.ContainsKey(currentElement)) {
						// Each capture of the same path appends to its list, so GetValueAt(path,
						// 1) returns the second occurrence.
						attributes.Get(currentElement).Add(captureBuffer.ToString());
					}
					else {
						ItemList2<String> newValues = new ItemList2<String>();
						newValues.Add(captureBuffer.ToString());
						attributes.Put(currentElement, newValues);
					}
				}
				finally {
					capturing = false;
					captureBuffer = new TextBuilder();
				}
			}

			// Removes the "/" and the local name that OnElementStart added; the lengths agree
			// because start and end strip prefixes the same way.
			pathBuffer.Length -= (_local.Length + 1);
		}

		public void OnText(String _content) {
			if (capturing) {
				try {
					captureBuffer.Append(StringUtil.XmlDecode(_content));
				}
				catch (Exception anye) {
					errorBuffer.Append(StringUtil.GetExceptionMessage(anye));
				}
			}
		}

		public void OnBinaryData(byte[] _content) {
			if (capturing) {
				try {
					captureBuffer.Append(StringUtil.XmlDecode(StringUtil.GetString(_content, parserEncoding)));
				}
				catch (Exception anye) {
					errorBuffer.Append(StringUtil.GetExceptionMessage(anye));
				}
			}
		}

		public void OnComment(String _uri) { }
		public void OnProcessingInstruction(String _uri) { }
		public void OnWarning(int _num, String _uri) { }
		public void OnEntity(String _uri, string[] _ss) { }
		public void OnEvdefenSection(String _uri) { }
		public void OnWhitespace(String _uri) { }
		public void OnSignificantWhitespace(String _uri) { }

		/// <summary>
		/// Attribute values are appended as given, without decoding and without a separator.
		/// </summary>
		public void OnAttribute(string _name, string _value) {
			if (capturing) {
				captureBuffer.Append(_value);
			}
		}

		public void OnDefaultAttribute(String _ns, String _local) { }

		protected internal String StripPrefix(String tag) {
			int index = tag.IndexOf(':');

			if (index > -1) {
				return StringHelper.Substring(tag, index + 1);
			}

			return tag;
		}

		protected internal TextBuilder pathBuffer = new TextBuilder();
		protected internal TextBuilder captureBuffer = new TextBuilder();
		protected internal TextBuilder errorBuffer = new TextBuilder();
		private ItemList2<String> elementsToSearch = new ItemList2<String>();
		/// <summary>
		/// Maps each captured path, spelled as in the document, to its captured values in document
		/// order.
		/// </summary>
		private KeyValueMap<String, ItemList2<String>> attributes = new KeyValueMap<String, ItemList2<String>>();
		private String parserEncoding = "utf-8";
		private String capturePath;

		public XmlStreamHandler() {
		}
	}
}

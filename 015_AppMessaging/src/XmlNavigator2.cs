using System;
using System.Globalization;

namespace App.Messaging
{
	/// <summary>
	/// A streaming XML reader: text is fed in pieces (Feed) or whole (Parse), and the handler gets
	/// its events (elements, text, sections) as soon as the markup is read. During an element start
	/// the element's attributes can be read (GetAttributeCount, GetAttributeLocalName,
	/// GetAttributeValue, GetAttributePrefix). With the tree built (SetBuildDom(true), the
	/// default) the document can be navigated afterwards by path (MoveTo, HasPath) and the selected
	/// element read (name, prefix, text, attributes, children). The parsing is MarkupParser's.
	/// </summary>
	internal sealed class XmlNavigator2
	{
		private readonly MarkupParser parser;
		private readonly IXmlHandler handler;
		private int stringProcessingOptions;
		private bool disableEntityEvent;

		public XmlNavigator2() : this(null)
		{
		}

		public XmlNavigator2(IXmlHandler eventHandler)
		{
			handler = eventHandler;
			parser = new MarkupParser(new EventRelay(this), this);
			parser.SetBuildDom(true);
		}

		// ---- settings ----

		/// <summary>Whether the element tree is kept for navigation.</summary>
		public void SetBuildDom(bool value)
		{
			parser.SetBuildDom(value);
		}

		/// <summary>Whether end tags are checked against the open elements.</summary>
		public void SetValidate(bool value)
		{
			parser.SetBalanceCheck(value);
		}

		/// <summary>
		/// Reads ("Name") or sets ("Name=Value") a setting. StringProcessingOptions (1: entity
		/// references in text and attribute values are decoded) and DisableEvalEntityEvent are
		/// kept here; the others are the parser's.
		/// </summary>
		public string SetConfig(string setting)
		{
			ConfigParser request = new ConfigParser(setting);
			if (request.IsNamed("StringProcessingOptions"))
			{
				if (request.IsRead())
					return stringProcessingOptions.ToString(CultureInfo.InvariantCulture);
				stringProcessingOptions = int.Parse(request.GetRawValue().Trim(), CultureInfo.InvariantCulture);
				return "";
			}
			if (request.IsNamed("DisableEvalEntityEvent"))
			{
				if (request.IsRead())
					return disableEntityEvent.ToString();
				disableEntityEvent = request.GetBool();
				return "";
			}
			return parser.Config(setting);
		}

		// ---- input ----

		public void Feed(char[] buffer, int offset, int count)
		{
			parser.FeedBuffer(buffer, offset, count);
		}

		/// <summary>Parses a whole document, then selects its root when the tree is kept.</summary>
		public void Parse(string text)
		{
			parser.ResetParser();
			parser.FeedChars(text ?? "");
			Finish();
		}

		/// <summary>Parses the document in a file.</summary>
		public void LoadDocument(string path)
		{
			parser.ResetParser();
			parser.ReadFromPath(path);
			Finish();
		}

		private void Finish()
		{
			parser.CloseParser(false);
			if (parser.GetBuildDom() && parser.RootNode != null)
				parser.SelectOrThrow("/");
		}

		/// <summary>Reports the text still buffered and starts over.</summary>
		public void FlushAndReset()
		{
			parser.FlushAndReset(true);
		}

		// ---- attributes of the current element ----

		public int GetAttributeCount()
		{
			return parser.GetAttributeCount();
		}

		private AttributeNode Attribute(int index)
		{
			return (AttributeNode)parser.Attributes.Get(index);
		}

		public string GetAttributeLocalName(int index)
		{
			return Attribute(index).GetName();
		}

		public string GetAttributeValue(int index)
		{
			return Attribute(index).GetValue();
		}

		public string GetAttributePrefix(int index)
		{
			return Attribute(index).GetPrefix();
		}

		public string GetAttributeName(int index)
		{
			string prefix = GetAttributePrefix(index);
			return string.IsNullOrEmpty(prefix) ? GetAttributeLocalName(index) : prefix + ":" + GetAttributeLocalName(index);
		}

		/// <summary>The value of the current element's attribute with this name, "" when missing.</summary>
		public string GetAttribute(string name)
		{
			for (int index = 0; index < GetAttributeCount(); index++)
			{
				if (GetAttributeLocalName(index).Equals(name) || GetAttributeName(index).Equals(name))
					return GetAttributeValue(index);
			}
			return "";
		}

		// ---- navigation ----

		/// <summary>Selects the element at a path; an unknown path fails.</summary>
		public void MoveTo(string path)
		{
			parser.SelectOrThrow(path);
		}

		public bool HasPath(string path)
		{
			return parser.NodeExists(path);
		}

		public string GetXPath()
		{
			return parser.GetCurrentXPath();
		}

		private ElementNode Current()
		{
			if (parser.currentNode == null)
				throw new MailException(MarkupParser.ErrDomUnavailable, "DOM tree unavailable (set BuildDOM to true and reparse).");
			return parser.currentNode;
		}

		public string GetNodeName()
		{
			return Current().GetName();
		}

		public string GetPrefix()
		{
			return Current().GetPrefix();
		}

		public string GetNamespaceUri()
		{
			return Current().GetNamespaceUri();
		}

		public string GetNodeType()
		{
			return "element";
		}

		/// <summary>The text inside the current element.</summary>
		public string GetText()
		{
			return Current().GetText();
		}

		/// <summary>The current element as written; needs CacheContent.</summary>
		public string GetOuterXml()
		{
			return parser.GetRawMarkup();
		}

		public int GetChildCount()
		{
			return Current().GetChildCount();
		}

		public string GetChildName(int index)
		{
			return Current().GetChildAt(index).GetName();
		}

		public string GetChildText(int index)
		{
			return Current().GetChildAt(index).GetText();
		}

		public string GetChildNamespace(int index)
		{
			return Current().GetChildAt(index).GetNamespaceUri();
		}

		public string GetChildPrefix(int index)
		{
			return Current().GetChildAt(index).GetPrefix();
		}

		public int GetNamespaceCount()
		{
			return parser.GetNamespaceCount();
		}

		public string GetNamespacePrefix(int index)
		{
			return parser.GetNamespaceAt(index).GetPrefix();
		}

		public string GetNamespaceUri(int index)
		{
			return parser.GetNamespaceAt(index).GetUri();
		}

		// ---- events ----

		private static string DecodeEntity(string name)
		{
			switch (name)
			{
				case "lt": return "<";
				case "gt": return ">";
				case "amp": return "&";
				case "apos": return "'";
				case "quot": return "\"";
			}
			try
			{
				if (name.StartsWith("#x") || name.StartsWith("#X"))
					return char.ConvertFromUtf32(int.Parse(name.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
				if (name.StartsWith("#"))
					return char.ConvertFromUtf32(int.Parse(name.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture));
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return null;
		}

		/// <summary>Passes the parser's events on to the handler.</summary>
		private sealed class EventRelay : IStorageWriter
		{
			private readonly XmlNavigator2 owner;

			public EventRelay(XmlNavigator2 navigator)
			{
				owner = navigator;
			}

			private IXmlHandler Handler
			{
				get
				{
					return owner.handler;
				}
			}

			public void WriteTitle(string text)
			{
				if (Handler != null)
					Handler.OnText(text);
			}

			public void WriteDivider(string prefix, string uri)
			{
				if (Handler != null)
					Handler.OnDefaultAttribute(prefix, uri);
			}

			public void WriteFooter(string uri)
			{
				if (Handler != null)
					Handler.OnSignificantWhitespace(uri);
			}

			public void WriteNote(string text)
			{
				if (Handler != null)
					Handler.OnWhitespace(text);
			}

			/// <summary>
			/// An entity reference the parser left as written is decoded when the string
			/// processing options ask for it.
			/// </summary>
			public void WriteList(string name, string[] values)
			{
				if ((owner.stringProcessingOptions & 1) != 0 && values[0].StartsWith("&"))
				{
					string decoded = DecodeEntity(name);
					if (decoded != null)
						values[0] = decoded;
				}
				if (Handler != null && !owner.disableEntityEvent)
					Handler.OnEntity(name, values);
			}

			public void WriteRowMarked(string uri, string localName, string qualifiedName, bool selfClosing)
			{
				if (Handler != null)
					Handler.OnElementStart(uri, localName, qualifiedName, selfClosing);
			}

			public void WriteRowFlagged(string uri, string localName, string qualifiedName, bool selfClosing)
			{
				if (Handler != null)
					Handler.OnElementEnd(uri, localName, qualifiedName, selfClosing);
			}

			public void WriteSummary(string text)
			{
				if (Handler != null)
					Handler.OnProcessingInstruction(text);
			}

			public void WriteHeader(string text)
			{
				if (Handler != null)
					Handler.OnComment(text);
			}

			public void WriteKeyValue(string name, string text)
			{
				if (Handler != null)
					Handler.OnAttribute(name, text);
			}

			public void WriteCaption(string text)
			{
				if (Handler != null)
					Handler.OnEvdefenSection(text);
			}

			public void WriteNumbered(int code, string message)
			{
				if (Handler != null)
					Handler.OnWarning(code, message);
			}
		}
	}
}

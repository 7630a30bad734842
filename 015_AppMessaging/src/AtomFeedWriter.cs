/*
 * Streams records out as an Atom feed. The first Handle, Begin or Apply call writes the XML
 * declaration and the opening feed tag with its namespace declarations. Handle renders each record
 * as an entry, Apply writes error elements, and Begin appends the closing feed tag. Text
 * accumulates in a buffer that is flushed after every call, to Output or, when that is unset, to
 * the context's output stream. The prefixes map records every prefix already declared, so the
 * header and later entries share one set of declarations.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;

namespace App.Messaging
{
	internal sealed class AtomFeedWriter : IExtendedEventTarget, IEventTarget
	{
		public const string AtomContentType = "application/atom+xml";

		public const int LogErrorCode = 501;

		public const string GeneratorName = "MelmeTro - http://www.melmetro.com";

		private TextBuilder buffer = new TextBuilder();

		public bool enabled = true;

		private bool headerWritten;

		private DataRecord feedItem;

		private XmlNamespaceDecl namespaceDecl = new XmlNamespaceDecl();

		private PropertyMap prefixes = new PropertyMap();

		public ByteStream2 Output;

		private OperationInfo operationInfo;

		private void WriteHeader(RequestContext context, DataRecord item)
		{
			headerWritten = true;
			buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			buffer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
			buffer.Append("xmlns:mirorel=\"http://www.melmetro.com/ns?MirorelOps/v2/\" ");
			buffer.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
			// The fixed prefixes are recorded, so the feed-item loop and DeclareNamespaces below
			// do not declare them a second time.
			prefixes.Put("mirorel", "xmlns:mirorel=\"http://www.melmetro.com/ns?MirorelOps/v2/\"");
			buffer.Append("xmlns:x=\"http://www.melmetro.com/ns?MirorelOps/v2/anonymous/\" ");
			prefixes.Put("x", "xmlns:x=\"http://www.melmetro.com/ns?MirorelOps/v2/anonymous/\"");
			prefixes.Put("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
			// The context's input item becomes the feed-level item unless End or Apply has already
			// captured one.
			if (context != null && feedItem == null)
			{
				feedItem = context.GetInputItem();
			}
			if (feedItem != null)
			{
				feedItem.Add("rss:generator", MirorelHelpers.XmlEncode("MelmeTro - http://www.melmetro.com"));
				PropertyMap namespaces = feedItem.GetNamespaces();
				IReadable keys = MirorelHelpers.GetBasicResult(namespaces);
				while (keys.HasValue())
				{
					string prefix = (string)keys.GetValueObject();
					string uri = (string)namespaces.Get(prefix);
					namespaceDecl.Build(prefix, uri);
					if (prefixes.Get(prefix) == null)
					{
						prefixes.Put(prefix, namespaceDecl.Declaration);
						buffer.Append(" " + namespaceDecl.Declaration);
					}
				}
				// Prefixes used in the feed item's field names, and then in the first record's,
				// are declared on the feed tag, because entries are rendered later with this same
				// prefixes map.
				this.DeclareNamespaces(feedItem);
			}
			if (item != null)
			{
				this.DeclareNamespaces(item);
			}
			buffer.Append(">");
			if (operationInfo != null)
			{
				// operationInfo is set only by End, so the info XML appears only if End ran before
				// the header was written.
				buffer.Append(operationInfo.BuildInfoXml());
			}
			if (feedItem != null)
			{
				// When a feed item exists, its fields are rendered as feed-level elements and the
				// method returns, in place of the fixed generator element below.
				AtomFeedBuilder feedBuilder = new AtomFeedBuilder(prefixes, true, feedItem);
				feedBuilder.outputAtom = true;
				feedBuilder.addGuid = false;
				buffer.Append(feedBuilder.Render());
				return;
			}
			buffer.Append("<generator uri=\"http://www.melmetro.com\" version=\"v2\">" + MirorelHelpers.XmlEncode("MelmeTro - http://www.melmetro.com") + "</generator>");
		}

		/// <summary>
		/// For each field name, the text before the first colon is treated as a prefix and declared
		/// once: with the item's namespace URI if it has one, otherwise bound to the same anonymous
		/// URI as x. The prefix rss is skipped. A name without a colon makes sure x is declared.
		/// For example, "geo:lat" with no known URI declares geo with the anonymous URI.
		/// </summary>
		private void DeclareNamespaces(DataRecord item)
		{
			ObjectList3 names = item.GetNames(null, false);
			for (int index = 0; index < names.Count(); index++)
			{
				string name = (string)names.ItemAt(index);
				int colon = 0;
				if ((colon = name.IndexOf(':')) != -1)
				{
					string prefix = StringHelper.Substring(name, 0, colon);
					if (!prefix.Equals("rss") && prefixes.Get(prefix) == null)
					{
						string uri = item.GetNamespaceUri(prefix);
						if (uri != null)
						{
							namespaceDecl.Build(prefix, uri);
							prefixes.Put(prefix, namespaceDecl.Declaration);
							buffer.Append(" " + namespaceDecl.Declaration);
						}
						else
						{
							prefixes.Put(prefix, "xmlns:" + prefix + "=\"http://www.melmetro.com/ns?MirorelOps/v2/anonymous/\"");
							buffer.Append(" xmlns:" + prefix + "=\"http://www.melmetro.com/ns?MirorelOps/v2/anonymous/\"");
						}
					}
				}
				else if (prefixes.Get("x") == null)
				{
					prefixes.Put("x", "xmlns:x=\"http://www.melmetro.com/ns?MirorelOps/v2/anonymous/\"");
					buffer.Append(" xmlns:x=\"http://www.melmetro.com/ns?MirorelOps/v2/anonymous/\"");
				}
			}
		}

		public void Handle(RequestContext context, DataRecord item)
		{
			if (!headerWritten)
			{
				WriteHeader(context, item);
				headerWritten = true;
			}
			// Entries are rendered with the prefixes the header declared.
			AtomFeedBuilder entryBuilder = new AtomFeedBuilder(prefixes, false, item);
			entryBuilder.outputAtom = true;
			buffer.Append(entryBuilder.Render());
			// Each entry is flushed immediately, so the response goes out record by record.
			WriteBuffer(context);
		}

		public void Begin(RequestContext context)
		{
			if (!headerWritten)
			{
				WriteHeader(context, null);
				headerWritten = true;
			}
			// Begin closes the feed. If nothing was handled, it first writes a full header, which
			// gives an empty feed.
			buffer.Append("</feed>\n");
			WriteBuffer(context);
		}

		private void WriteBuffer(RequestContext context)
		{
			try
			{
				byte[] data = null;
				ByteStream2 stream = Output;
				data = StringUtilities.ToBytes(buffer.ToString());
				// Output takes priority, and context.OutputStream is used only when Output is
				// null. With neither stream, the text is dropped when the buffer is reset.
				if (stream == null && context.OutputStream != null)
				{
					stream = context.OutputStream;
				}
				if (stream != null)
				{
					stream.WriteBytes(data);
					stream.Flush();
				}
				// The buffer is replaced only after a successful write; on failure, the text stays
				// in it and the error is wrapped in a MirorelException.
				buffer = new TextBuilder();
			}
			catch (Exception ex)
			{
				throw new MirorelException("mirorel:atom_repsonse", "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + MailException.GetMessage(ex));
			}
		}

		public void Apply(RequestContext context, MirorelException error)
		{
			string message = "";
			message += error.GetMessage();
			// If the error arrives before any output, the feed item's title and description are
			// set to the error message so the header shows them; the error code and message then
			// follow as mirorel elements.
			if (!headerWritten)
			{
				if (context != null && feedItem == null)
				{
					feedItem = context.GetInputItem();
				}
				if (feedItem != null)
				{
					feedItem.Set("rss:title", "Error code: " + error.GetMessage());
					feedItem.Set("rss:description", "Error : " + error.GetMessage());
				}
				WriteHeader(context, null);
				headerWritten = true;
			}
			buffer.Append("<mirorel:ecode>" + MirorelHelpers.XmlEncode(error.GetCode()) + "</mirorel:ecode>");
			buffer.Append("<mirorel:emessage>" + MirorelHelpers.XmlEncode(message) + "</mirorel:emessage>");
			WriteBuffer(context);
		}

		public void End(RequestContext context)
		{
			if (feedItem == null)
			{
				feedItem = context.GetInputItem();
			}
			// When the context has a script block on its stack, the top block's info is used;
			// otherwise the operation is looked up by the feed item's _opname field.
			if (context.responseState.ScriptStack.Count() > 0)
			{
				ScriptBlock block = (ScriptBlock)context.responseState.ScriptStack.Peek();
				if (block != null)
				{
					operationInfo = block.GetInfo();
					return;
				}
			}
			else
			{
				string operationName = feedItem.GetString("_opname", false);
				if (operationName != null)
				{
					operationInfo = (OperationInfo)context.responseState.Operations.Get(operationName);
				}
			}
		}
	}
}

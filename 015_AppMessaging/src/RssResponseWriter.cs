using System;

namespace App.Messaging
{
	/// <summary>
	/// The RssResponseWriter class is tied to the &lt;mirorel:writerss&gt;. It is
	/// responsible for creating a valid RSS out of the outgoing content.
	/// It either writes an error message if there is one or all the
	/// results into the output stream.
	/// 
	/// the default for content type is application/xml
	/// </summary>
	internal sealed class RssResponseWriter : IExtendedEventTarget, IEventTarget
	{

		public const int LogErrorCode = 501;

		private bool headerWritten = false;
		public DataRecord rssNode = null;
		/// <summary>
		/// The DataWriter to write the output to.
		/// </summary>
		public ByteStream2 responseStream = null;

		private TextBuilder buffer = new TextBuilder();
		private XmlNamespaceDecl namespaceDecl;
		private PropertyMap namespaces;
		private OperationInfo operationInfo;

		public RssResponseWriter()
		{
			namespaceDecl = new XmlNamespaceDecl();
			namespaces = new PropertyMap();
		}

		public const string GeneratorName = "MelmeTro - http://www.melmetro.example";

		/// <summary>
		/// The content type for the generated RSS. 
		/// </summary>
		public const string XmlContentType = "application/xml";

		private void WriteListInfo(DataRecord i)
		{
			if (i == null)
			{
				return;
			}

			buffer.Append("<ls:treatAs>list</ls:treatAs>\n");
			buffer.Append("<ls:listinfo>\n");

			ObjectList3 keys = i.FindAttrs("*");
			for (int idx = 0; idx < keys.Size(); idx++)
			{
				string sKey = (string)keys.Get(idx);
				int ci = sKey.IndexOf(':');
				if (ci != -1)
				{
					string scheme = i.GetAttrDefault(StringHelper.Substring(sKey, 0, ci));
					if (scheme != null)
					{
						//remove the ns
						sKey = StringHelper.Substring(sKey, ci + 1);
						buffer.Append("<ls:sort ns=\"" + scheme + "\" label=\"" + sKey + "\" CXMLElement=\"" + sKey + "\"/>\n");
					}
				}
			}

			buffer.Append("</ls:listinfo>\n");

		}

		private void WriteHeader(RequestContext i, DataRecord k)
		{
			headerWritten = true;
			buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			//Add <rss> + Prefix Defs

			buffer.Append("<rss version=\"2.0\" ");
			buffer.Append("xmlns:mirorel=\"http://www.melmetro.example/ns?MirorelOps/v2/\" ");
			buffer.Append("xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005\" ");
			buffer.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
			namespaces.Put("mirorel", "xmlns:mirorel=\"http://www.melmetro.example/ns?MirorelOps/v2/\"");

			buffer.Append("xmlns:x=\"http://www.melmetro.example/ns?MirorelOps/v2/anonymous/\" ");
			namespaces.Put("x", "xmlns:x=\"http://www.melmetro.example/ns?MirorelOps/v2/anonymous/\"");

			namespaces.Put("ls", "xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005");
			namespaces.Put("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");

			if ((i != null) && (rssNode == null))
			{
				rssNode = i.GetRootMeta();
			}

			if (rssNode != null)
			{
				rssNode.AppendAttr("rss:generator", MirorelHelpers.XmlEncode(GeneratorName));
				PropertyMap ns = rssNode.GetNamespaces();
				IReadable sKeys = (IReadable)MirorelHelpers.GetBasicResult(ns);
				while (sKeys.HasValue())
				{
					//get the namespace prefix from the key
					string key = (string)sKeys.GetValueObject();
					string scheme = (string)ns.Get(key);

					namespaceDecl.Build(key, scheme);
					if (namespaces.Get(key) == null)
					{
						namespaces.Put(key, namespaceDecl.Declaration);
						buffer.Append(" " + namespaceDecl.Declaration);
					}
				}
			}

			buffer.Append(">");

			buffer.Append("<channel>\n");

			//write the treat as list if its there
			if ((rssNode != null) && (rssNode.GetAttrValues("rss:treatas", false) != null))
			{
				if (rssNode.GetAttr("rss:treatas", false).Equals("list"))
				{
					WriteListInfo(k);
				}
				rssNode.SetAttrValues("rss:treatas", (ObjectList3)null);

			}
			else
			{
				WriteListInfo(k);
			}


			if (operationInfo != null)
			{
				buffer.Append(operationInfo.BuildInfoXml());
			}
			//Add the channel attributes
			if (rssNode != null)
			{
				AtomFeedBuilder a = new AtomFeedBuilder(namespaces, true, rssNode);
				//suppress the item descriptions from the preamble
				a.addGuid = false;
				buffer.Append(a.Render());
			}
			else
			{
				buffer.Append("<generator>" + MirorelHelpers.XmlEncode(GeneratorName) + "</generator>");
			}
		}

		/// <summary>
		/// This method is responsible for printing each xml item
		/// to the final output stream. The request and itemctx can be null
		/// if the item included is the treat as list.
		/// </summary>
		public void Handle(RequestContext i, DataRecord k)
		{
			//the rss header is written only once, before the first item
			if (!headerWritten)
			{
				WriteHeader(i, k);
				headerWritten = true;
			}

			AtomFeedBuilder m = new AtomFeedBuilder(namespaces, false, k);
			if ((i != null) && (!i.responseState.AddGuid))
			{
				m.addGuid = false;
			}
			buffer.Append(m.Render());

			Flush(i);
		}


		public void Begin(RequestContext i)
		{
			if (!headerWritten)
			{
				WriteHeader(i, null);
				headerWritten = true;
			}
			buffer.Append("</channel>\n");
			buffer.Append("</rss>\n");

			Flush(i);
		}

		private void Flush(RequestContext i)
		{
			try
			{
				byte[] k = null;
				ByteStream2 l = responseStream;
				k = StringUtilities.GetUtf8Bytes(buffer.ToString());


				if ((l == null) && (i != null) && (i.OutputStream != null))
				{
					l = i.OutputStream;
				}

				if (l != null)
				{
					l.WriteBytes(k);
					l.Flush();
				}
				buffer = new TextBuilder();
			}
			catch (Exception x)
			{
				throw new MirorelException("mirorel:rss_repsonse", "Unable to write RSS to the response." + "The write failed because of the following error." + MailException.GetMessage(x));
			}
		}

		public void Apply(RequestContext i, MirorelException k)
		{
			string e = "";
			e += k.GetMessage();
			if (!headerWritten)
			{
				if ((i != null) && (this.rssNode == null))
				{
					this.rssNode = i.GetRootMeta();
				}

				this.rssNode.WriteAttr("rss:title", "Error: " + e);
				this.rssNode.WriteAttr("rss:description", "Error Code: " + k.GetErrorCode() + " -- Error Description: " + e);
				WriteHeader(i, null);
				headerWritten = true;
			}

			buffer.Append("<mirorel:ecode>" + MirorelHelpers.XmlEncode(k.GetErrorCode()) + "</mirorel:ecode>");
			buffer.Append("<mirorel:emessage>" + MirorelHelpers.XmlEncode(e) + "</mirorel:emessage>");

			Flush(i);
		}

		public void End(RequestContext i)
		{
			if (this.rssNode == null)
			{
				this.rssNode = i.GetRootMeta();
			}

			if (i.responseState.ScriptStack.Count() > 0)
			{
				ScriptBlock l = (ScriptBlock)i.responseState.ScriptStack.Peek();

				if (l != null)
				{
					this.operationInfo = l.GetInfo();
				}
			}
			else
			{
				string m2 = rssNode.GetAttr("_opname", false);
				if (m2 != null)
				{
					this.operationInfo = (OperationInfo)i.responseState.Operations.Get(m2);
				}
			}
		}
	}
}

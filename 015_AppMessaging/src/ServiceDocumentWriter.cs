/*
 * Writes an AtomPub service document: a service element with one workspace that lists entity sets,
 * plus singletons in version 4 or later. Handle and Begin both write the opening part once, using
 * the IsDefaultVersion flag set by BeginService. Handle adds one workspace item per qualifying
 * record, and Begin closes the document. Output is flushed after every step.
 */
using System;
namespace App.Messaging
{
	internal class ServiceDocumentWriter : FeedWriterBase
	{
		/// <summary>
		/// Opens the document if no record did, so an empty list still gives a complete service
		/// element, then closes and flushes it.
		/// </summary>
		public override void Begin(RequestContext context)
		{
			if (!IsDefaultVersion)
			{
				BeginService(context);
			}
			WriteServiceEnd();
			FlushOutput(context);
		}

		/// <summary>
		/// A record needs both "odata:kind" and "odata:name". "entityset" becomes a collection;
		/// "singleton" is written only in version 4 or later, and other kinds are ignored.
		/// </summary>
		public override void Handle(RequestContext context, DataRecord record)
		{
			if (!IsDefaultVersion)
			{
				BeginService(context);
			}
			if (record != null)
			{
				if (!StringUtil.IsNullOrEmpty(record.Get("odata:kind")))
				{
					if (!StringUtil.IsNullOrEmpty(record.Get("odata:name")))
					{
						if (record.Get("odata:kind").ToLower().Equals("entityset"))
						{
							WriteCollection(record.Get("odata:name"));
						}
						else
						{
							if (record.Get("odata:kind").ToLower().Equals("singleton"))
							{
								if (ProtocolVersion >= Version4)
								{
									WriteWorkspaceItem("metadata:singleton", record.Get("odata:name"));
								}
							}
						}
					}
				}
			}
			FlushOutput(context);
		}

		/// <summary>
		/// A null title falls back to "Default"; xml:base uses ServiceUri as set by BeginService.
		/// </summary>
		protected internal virtual void WriteServiceStart(string title)
		{
			OutputBuffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n");
			OutputBuffer.Append("<service xml:base=\"");
			if (title == null)
			{
				title = "Default";
			}
			OutputBuffer.Append(MirorelHelpers.XmlEncode(ServiceUri));
			OutputBuffer.Append("\" ");
			OutputBuffer.Append("xmlns:atom=\"http://www.w3.org/2005/Atom\" ");
			OutputBuffer.Append("xmlns:app=\"http://www.w3.org/2007/app\" ");
			if (ProtocolVersion >= Version4)
			{
				OutputBuffer.Append("xmlns:metadata=\"").Append(ODataMetadataNamespace).Append("\" ");
				OutputBuffer.Append("metadata:context=\"$metadata\" ");
			}
			OutputBuffer.Append("xmlns=\"http://www.w3.org/2007/app\">\r\n");
			OutputBuffer.Append(FeedWriterBase.Indent + "<workspace>\r\n");
			OutputBuffer.Append(FeedWriterBase.Indent2 + "<atom:title>" + MirorelHelpers.XmlEncode(title) + "</atom:title>\r\n");
		}

		protected internal virtual void WriteCollection(string name)
		{
			WriteWorkspaceItem("collection", name);
		}

		protected internal virtual void WriteWorkspaceItem(string element, string name)
		{
			OutputBuffer.Append(FeedWriterBase.Indent2 + "<" + element + " href=\"");
			OutputBuffer.Append(MirorelHelpers.XmlEncode(name));
			OutputBuffer.Append("\">\r\n");
			OutputBuffer.Append(FeedWriterBase.Indent3 + "<atom:title>");
			OutputBuffer.Append(MirorelHelpers.XmlEncode(name));
			OutputBuffer.Append("</atom:title>\r\n");
			OutputBuffer.Append(FeedWriterBase.Indent2 + "</" + element + ">\r\n");
		}

		protected internal virtual void WriteServiceEnd()
		{
			OutputBuffer.Append(FeedWriterBase.Indent + "</workspace>\r\n</service>\r\n");
		}

		protected internal void BeginService(RequestContext context)
		{
			IsDefaultVersion = true;
			DataRecord settings = context.GetRootMeta();
			ServiceUri = settings.Get("rss:link");
			if (settings != null)
			{
				if (settings.Get("odata:link") != null)
				{
					ServiceUri = settings.Get("odata:link");
					if (ServiceUri == null)
					{
						ServiceUri = "";
					}
					int index = ServiceUri.IndexOf(".rsc");
					if (index > -1)
					{
						ServiceUri = StringHelper.Substring(ServiceUri, 0, index + 4) + "/";
					}
					string contextName = PageOperation.GetPathAuthToken(ContextProvider.GetDefaultContext());
					if (!StringUtil.IsNullOrEmpty(contextName))
					{
						ServiceUri = ServiceUri + "@" + contextName + "/";
					}
				}
			}
			WriteServiceStart(TitleValue);
			FlushOutput(context);
		}

		/// <summary>
		/// Without "odata:format", an Accept header naming application/xml or application/atom+xml
		/// selects application/xml. Any other Accept header, or none, selects the atomsvc type. A
		/// format of "xml" or "application/atom+xml" selects application/xml.
		/// </summary>
		protected internal override string GetContentType(RequestContext context)
		{
			string format = context.GetRootMeta().Get("odata:format");
			if (MirorelHelpers.IsEmpty(format))
			{
				string accept = context.GetItemByKey("").Get("Accept");
				if (!MirorelHelpers.IsEmpty(accept))
				{
					if (!(accept.IndexOf("application/xml") > -1))
					{
						if (accept.IndexOf("application/atom+xml") < 0)
						{
							return "application/atomsvc+xml;charset=utf-8";
						}
					}
					return "application/xml;charset=utf-8";
				}
				return "application/atomsvc+xml;charset=utf-8";
			}
			if (StringHelper.EqualsIgnoreCase(format, "xml") || StringHelper.EqualsIgnoreCase(format, "application/atom+xml"))
			{
				return "application/xml;charset=utf-8";
			}
			return "application/atomsvc+xml;charset=utf-8";
		}

		protected internal string ServiceUri = "";

		public ServiceDocumentWriter()
		{
		}
	}
}

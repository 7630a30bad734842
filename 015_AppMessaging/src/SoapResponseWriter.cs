/*
 * Builds a SOAP envelope response from the records passed to it while a request runs. Handle keeps
 * a copy of each record, Apply stores a fault, and End sets the OperationInfo whose outputs shape
 * each item. Begin then writes the envelope, holding either an <operation>Response element with
 * one Item per record or a soap:Fault, and sends the text as bytes to the request's output stream.
 * WriteItem reads operation, so End has to set it before Begin writes any items.
 */
using System;
using System.Text;

namespace App.Messaging
{
	internal sealed class SoapResponseWriter : IExtendedEventTarget, IEventTarget
	{
		private void OpenElement(string name)
		{
			// Each opened element declares the fixed default namespace used by this application.
			this.output.Append('<').Append(name).Append(" xmlns='").Append("http://www.feedhost.example/ns?MirorelOps/v2/anonymous/").Append("'>");
		}

		private void WriteEnvelopeStart(RequestContext c)
		{
			this.output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			this.output.Append("<soap:Envelope xmlns:soap='").Append("http://schemas.xmlsoap.org/soap/envelope/").Append("'>").Append("<soap:Body>");
		}

		private void CloseElement(string name)
		{
			this.output.Append("</").Append(name).Append(">");
		}

		private void WriteEnvelopeEnd()
		{
			this.output.Append("</soap:Body></soap:Envelope>");
		}

		public void Handle(RequestContext c, DataRecord call)
		{
			// The record is copied, so later changes to the caller's record do not alter the
			// response.
			DataRecord item = DataRecord.Copy(call, false);
			this.items.Add(item);
		}

		public void Begin(RequestContext c)
		{
			this.WriteEnvelopeStart(c);
			if (this.fault == null)
			{
				string responseName = WsdlGenerator.GetOperationName() + "Response";
				this.OpenElement(responseName);
				for (int i = 0; i < this.items.Size(); i++)
				{
					DataRecord record = (DataRecord)this.items.Get(i);
					this.WriteItem(record);
				}
				this.CloseElement(responseName);
			}
			else
			{
				this.WriteFault();
			}
			this.WriteEnvelopeEnd();
			this.WriteResponse(c);
		}

		private void WriteResponse(RequestContext c)
		{
			try
			{
				byte[] bytes = StringUtilities.ToBytes(this.output.ToString());
				ByteStream2 stream = c.outputStream;
				if (stream != null)
				{
					stream.Write(bytes);
					stream.Flush();
				}
			}
			catch (Exception ex)
			{
				throw new MirorelException("mirorel:soap_repsonse", "Unable to write SOAP to the response.The write failed because of the following error." + MailException.GetMessage(ex));
			}
		}

		public void Apply(RequestContext c, MirorelException fault)
		{
			this.fault = fault;
		}

		private void WriteItem(DataRecord pa)
		{
			this.output.Append("<Item>");
			ObjectList3 names = pa.FindAttrs("*");
			if (names.Size() > 0)
			{
				names.Sort();
			}
			// Wildcard mode applies when there are no outputs or a single "*" output. Each
			// attribute, sorted by name, becomes Attr with a Name and one Value per row. A
			// prefixed name declares its prefix with the record's default namespace, or with a
			// fixed RSS namespace when there is none.
			if (this.operation.Outputs == null || (this.operation.Outputs.Size() == 1 && ((QueryOptions)this.operation.Outputs.Get(0)).Alias.Equals("*")))
			{
				for (int i = 0; i < names.Size(); i++)
				{
					this.output.Append("<Attr>").Append("<Name");
					string name = (string)names.Get(i);
					int colon = name.IndexOf(':');
					if (colon > 0)
					{
						string prefix = StringHelper.Substring(name, 0, colon);
						string namespaceUri = pa.GetAttrDefault(prefix);
						if (namespaceUri == null)
						{
							namespaceUri = "http://backend.userland.com/rss2";
						}
						this.output.Append(" xmlns:").Append(prefix).Append("='").Append(namespaceUri).Append("'");
					}
					this.output.Append(">").Append(name).Append("</Name>");
					for (int j = 1; j <= pa.GetValueCount(name); j++)
					{
						string value = MirorelHelpers.XmlEncode(pa.GetValueAt(name, j));
						this.output.Append("<Value>").Append(value).Append("</Value>");
					}
					this.output.Append("</Attr>");
				}
			}
			else
			{
				for (int k = 0; k < this.operation.Outputs.Size(); k++)
				{
					// With explicit outputs, each column is named by its Hint or, failing that,
					// its Alias, with a trailing # removed, and its values are looked up by the
					// lowercase name: the alias "Title#" reads "title" and writes one <Title>
					// element per value.
					QueryOptions column = (QueryOptions)this.operation.Outputs.Get(k);
					string columnName = column.Hint;
					if (columnName == null || columnName.Length == 0)
					{
						columnName = column.Alias;
					}
					if (columnName.EndsWith("#"))
					{
						columnName = StringHelper.Substring(columnName, 0, columnName.Length - 1);
					}
					for (int l = 1; l <= pa.GetValueCount(columnName.ToLower()); l++)
					{
						string value2 = MirorelHelpers.XmlEncode(pa.GetValueAt(columnName.ToLower(), l));
						this.output.Append("<").Append(columnName).Append(">").Append(value2).Append("</").Append(columnName).Append(">");
					}
				}
			}
			this.output.Append("</Item>");
		}

		private void WriteFault()
		{
			string culprit = "soap:Server";
			// The fault code is soap:Client only for the codes soap:Client or Client; every other
			// code reports soap:Server.
			if (MirorelHelpers.AreEqual("soap:Client", this.fault.GetCode()) || MirorelHelpers.AreEqual("Client", this.fault.GetCode()))
			{
				culprit = "soap:Client";
			}
			this.output.Append("<soap:Fault>").Append("<faultcode>").Append(culprit).Append("</faultcode>").Append("<faultstring>").Append(MirorelHelpers.XmlEncode(MailException.GetMessage(this.fault))).Append("</faultstring>").Append("<detail>").Append(MirorelHelpers.XmlEncode(this.fault.ToString())).Append("</detail>").Append("</soap:Fault>");
		}

		public void End(RequestContext c)
		{
			// requestParams is filled on the first call only and is reused when there is no script
			// on the stack.
			if (this.requestParams == null)
			{
				this.requestParams = c.GetInput();
			}
			if (c.responseState.scripts.Depth() > 0)
			{
				// When a script is running, its info is used; when the stack is empty, the
				// operation is looked up by the _opname input. A null top leaves operation
				// unchanged.
				ScriptBlock block = (ScriptBlock)c.responseState.scripts.Peek();
				if (block != null)
				{
					this.operation = block.GetInfo();
					return;
				}
			}
			else
			{
				string operationName = this.requestParams.GetAttrText("_opname", false);
				if (operationName != null)
				{
					this.operation = (OperationInfo)c.responseState.operations.Get(operationName);
				}
			}
		}

		internal const string SoapEnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private ObjectList3 items = new ObjectList3();

		private TextBuilder output = new TextBuilder();

		private MirorelException fault;

		private OperationInfo operation;

		public DataRecord requestParams;
	}
}

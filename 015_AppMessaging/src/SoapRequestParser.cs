/*
 * Turns a SOAP request text into the request's _input record. Resolve clears _input, marks it with
 * @soap and feeds the source's key string to a MarkupParser that builds no DOM and sends its
 * events to SoapXmlSink. The sink collects character text; on WriteRowFlagged it stores that text
 * as the next numbered value under the tag name and also under the local name without the prefix.
 * Parse failures become MirorelException.
 */
using System;
using System.IO;

namespace App.Messaging
{
	internal sealed class SoapRequestParser : IColumnResolver
	{
		private string FormatParseError(Exception cause)
		{
			string text = cause.ToString();
			return "Failure parsing SOAP: " + text;
		}

		private void ParseSoap(string soapText, DataRecord destPa)
		{
			try
			{
				MarkupParser parser = new MarkupParser(new SoapRequestParser.SoapXmlSink(destPa), new object());
				parser.SetBuildDom(false);
				parser.FeedChars(soapText);
			}
			catch (Exception ex)
			{
				throw new MirorelException("mirorel:parse_soap_packet", this.FormatParseError(ex));
			}
		}

		public DataRecord Resolve(RequestContext c, IStringAccessor source)
		{
			DataRecord input = c.GetItem("_input");
			input.ClearAttr("*");
			input.WriteAttr("@soap", "@soap");
			try
			{
				this.ParseSoap(source.GetKey(), input);
			}
			catch (IOException ex)
			{
				throw new MirorelException("mirorel:soap_input_check", this.FormatParseError(ex));
			}
			return input;
		}

		public SoapRequestParser()
		{
		}

		private sealed class SoapXmlSink : IStorageWriter
		{
			public SoapXmlSink(DataRecord record)
			{
				this.record = record;
			}

			public void WriteTitle(string text)
			{
				// Character text builds up until the next row call stores or discards it.
				this.buffer.Append(text);
			}

			public void WriteHeader(string line)
			{
			}

			/// <summary>
			/// Two ns:a elements with the texts x and y give ns:a#1=x and a#1=x, then ns:a#2=y and
			/// a#2=y. The buffer is emptied after each store; an empty tag stores nothing and keeps
			/// the buffer.
			/// </summary>
			public void WriteRowFlagged(string ns, string tag, string qualifiedName, bool empty)
			{
				if (!MirorelHelpers.IsEmpty(tag))
				{
					try
					{
						int count = this.record.GetValueCount(tag);
						string col = tag + "#" + (count + 1);
						this.record.WriteAttr(col, this.buffer.ToString());
						int colon = tag.IndexOf(":");
						if (colon != -1)
						{
							tag = StringHelper.Substring(tag, colon + 1);
							count = this.record.GetValueCount(tag);
							col = tag + "#" + (count + 1);
							this.record.WriteAttr(col, this.buffer.ToString());
						}
						this.buffer.SetLength(0);
					}
					catch (Exception)
					{
					}
				}
			}

			public void WriteFooter(string dataS)
			{
			}

			public void WriteNumbered(int i, string docURL)
			{
			}

			public void WriteList(string v, string[] x)
			{
			}

			public void WriteNote(string v)
			{
			}

			public void WriteCaption(string publicID)
			{
			}

			public void WriteSummary(string systemID)
			{
			}

			public void WriteKeyValue(string badName, string badValue)
			{
			}

			public void WriteRowMarked(string ns, string tag, string attr, bool duplicate)
			{
				// Discards any text collected before this call, so a stored value holds only the
				// text gathered since.
				this.buffer.SetLength(0);
			}

			public void WriteDivider(string p, string uri)
			{
			}

			private DataRecord record;

			private TextBuilder buffer = new TextBuilder(16);
		}
	}
}

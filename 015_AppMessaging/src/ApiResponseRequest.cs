/*
 * Sends an HTTP request through the HttpRequestExecutor base and turns its XML response into
 * records, renaming the result_data count and status elements to short field names. When the base
 * error handling throws, HandleError maps some 404 failures to 401 errors for the testconnection
 * and memberauthenticationconfirm operations. For other failures it re-reads the raw response for
 * error codes and messages and, if that raises nothing, may emit a child paging row.
 */
using System;

namespace App.Messaging
{
	internal class ApiResponseRequest: HttpRequestExecutor
	{
		public ApiResponseRequest() : base() {}
		public ApiResponseRequest(RequestContext3 requestContext, RecordWriter2 writer) : base(requestContext, writer)
		{
		}
		public override RecordWriter2 CreateHandler()
		{
			StreamRecordWriter writer = new StreamRecordWriter(context, false);
			writer.xmlWriter.SetEmitEmpty(false);
			writer.xmlWriter.SetTrackIndexes(true);
			MapResultElements(writer);
			writer.WriteEnd();
			return writer;
		}
		private void MapResultElements(RecordWriter2 writer)
		{
			// Each result_data path is stored under a short name. CheckResponseErrors reads
			// statuscode from the first record and EmitChildPaging reads totalcount and
			// resultcount from the repeated values, so renaming any of them here means changing
			// those reads too.
			writer.elementNames.Put("result_data/total_count", "totalcount");
			writer.elementNames.Put("result_data/status_code", "statuscode");
			writer.elementNames.Put("result_data/display_record_from", "offset");
			writer.elementNames.Put("result_data/display_record_to", "resultcount");
		}
		public override void SetAuthorization()
		{
		}

		public override void SetContentType()
		{
			// Accept and content types come from the context values accepttype and contenttype,
			// falling back to application/xml and application/x-www-form-urlencoded when a value
			// is null or empty.
			requestOptions.SetAcceptType((!StringUtil.IsNullOrEmpty(context.GetValue("accepttype"))) ? (context.GetValue("accepttype")) : ("application/xml"));
			requestOptions.SetContentType((!StringUtil.IsNullOrEmpty(context.GetValue("contenttype"))) ? (context.GetValue("contenttype")) : ("application/x-www-form-urlencoded"));
		}

		public override void HandleError(System.Exception e)
		{
			try
			{
				base.HandleError(e);
			}
			catch (MirorelException ex)
			{
				string message = StringUtil.GetMessage((System.Exception)ex);
				string operation = StringUtil.DefaultIfEmpty(context.GetValue("callingoperation"), "");
				// A 404 in the message is reported as a 401 credential error for these two
				// operations only. The callingoperation value defaults to an empty string, so
				// Equals is never called on null.
				if (operation.Equals("testconnection") && message.Contains("404"))
				{
					throw ErrorMessages5.Create("401", "The shop ID or authorization code is wrong.");
				}
				else if (operation.Equals("memberauthenticationconfirm") && message.Contains("404"))
				{
					throw ErrorMessages5.Create("401", "The MemberId or MemberPassword is wrong.");
				}
				else
				{
					// If neither branch throws, the caught exception is not rethrown.
					// CheckResponseErrors may raise an error built from the response body, and
					// EmitChildPaging runs only when it returns.
					CheckResponseErrors();
					EmitChildPaging();
				}
			}
		}
		/// <summary>
		/// Pushes one row carrying the reported total in childpagingrow when no records were parsed
		/// but the total exceeds the returned count; unparsable numbers count as 0. For example,
		/// totalcount 250 and resultcount 100 push childpagingrow 250, while 100 and 100 push
		/// nothing.
		/// </summary>
		private void EmitChildPaging()
		{
			string totalKey = "totalcount";
			string countKey = "resultcount";
			XmlRecordReader reader = ((StreamRecordWriter)responseHandler).xmlWriter;
			if (0 == reader.CountRecords() && reader.GetRepeatedValues().ContainsKey(totalKey) && reader.GetRepeatedValues().ContainsKey(countKey) && !StringUtil.IsNullOrEmpty(reader.GetRepeatedValues().Get(totalKey).GetAt(0)) && !StringUtil.IsNullOrEmpty(reader.GetRepeatedValues().Get(countKey).GetAt(0)))
			{
				int total = StringUtil.ToInt(reader.GetRepeatedValues().Get(totalKey).GetAt(0), 0);
				int count = StringUtil.ToInt(reader.GetRepeatedValues().Get(countKey).GetAt(0), 0);
				if (total > count)
				{
					context.SetField("childpagingrow", reader.GetRepeatedValues().Get(totalKey).GetAt(0));
					context.PushResults();
				}
			}
		}
		private void CheckResponseErrors()
		{
			XmlRecordReader reader = ((StreamRecordWriter)responseHandler).xmlWriter;
			if (StringUtil.StartsWith(requestSender.GetContentTypeHeader(), "application/xml", true) || StringUtil.StartsWith(requestSender.GetContentTypeHeader(), "text/xml", true))
			{
				if (0 == reader.CountRecords() || (0 < reader.CountRecords() && !StringUtil.EqualsIgnoreCase(reader.GetRecords().ItemAt(0).GetValue("statuscode"), "200")))
				{
					string response = GetResponseText();
					TextBuilder errors = new TextBuilder();
					ItemList<string> notFoundCodes = new ItemList<string>();
					notFoundCodes.Add("406");
					notFoundCodes.Add("903");
					notFoundCodes.Add("E03");
					XmlRecordReader parser = new XmlRecordReader(context);
					parser.SetRawMode(true);
					bool hasError = false;
					// The raw response is parsed again under each of the two roots. The errors
					// text and hasError carry over between them, so an error found under
					// result_data throws before response is tried.
					foreach (string path in new string[]
					{
						"/result_data/",
						"/response/"
					})
					{
						parser.ConfigureWithPath(new PropertyMap(), path, true);
						parser.FeedText(response);
						using (ItemEnumerator2<DataRow2> rows = parser.GetRecords().Iterate())
						{
							while (rows.MoveNext())
							{
								DataRow2 row = rows.Current;
								string code = "";
								// A non-empty code other than 200 wins; otherwise a non-empty
								// status_code other than 200 is used. A row with neither keeps an
								// empty code and does not set hasError.
								if (StringUtil.IsNullOrEmpty(row.GetValue("code")) || StringUtil.EqualsIgnoreCase(row.GetValue("code"), "200"))
								{
									if (!StringUtil.IsNullOrEmpty(row.GetValue("status_code")) && !StringUtil.EqualsIgnoreCase(row.GetValue("status_code"), "200"))
									{
										code = row.GetValue("status_code");
										hasError = true;
									}
								}
								else
								{
									code = row.GetValue("code");
									hasError = true;
								}
								if (notFoundCodes.Contains(code))
								{
									throw new InternalException("The resource was not found");
								}
								errors.Append("[" + code + "] ");
								if (!StringUtil.IsNullOrEmpty(row.GetValue("message")))
								{
									errors.Append(StringUtil.Unescape(row.GetValue("message")) + "\n");
								}
								else if (!StringUtil.IsNullOrEmpty(row.GetValue("error_message")))
								{
									errors.Append(StringUtil.Unescape(row.GetValue("error_message")) + "\n");
								}
							}
						}
						if (hasError)
						{
							throw new MirorelException("ExecuteRequest", errors.ToString());
						}
					}
				}
			}
		}
	}
}

/*
 * Lets scripts drive the HTTP response through the default record view's writer. WriteAttr splits
 * an optional tag before a colon, sends header-tagged names to the writer as a header, and then
 * dispatches on the key (statuscode, statusdescription, redirect, writefile, writebase64, buffer,
 * write) to a matching writer call. I/O failures become MirorelExceptions, and unknown keys are
 * ignored. GetAttr answers only redirect and buffer.
 */
using System;               // Exception
using System.Collections;   // Queue
using System.IO;            // Stream

namespace App.Messaging
{
	internal sealed class ResponseItem : DynamicItem
	{
		public const string ResponseName = "_response";
		private RequestContext context = null;
		private IRecordView recordView = null;
		public string NameFilter = "*";

		public ResponseItem(RequestContext requestContext)
		{
			context = requestContext;
			recordView = ContextProvider.GetDefaultContext();

			// set the object name
			this.ItemName = ResponseName;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			return new ResponseItem(context) { NameFilter = filter };
		}
		// get a string value

		public override string GetAttr(string name, bool flag)
		{
			string key = name;
			string result = null;

			// look for a tag...
			int colon = name.IndexOf((char)':');
			if (colon != -1)
			{
				// The tag is computed and discarded, so any:redirect reads exactly like redirect.
				StringHelper.Substring(name, 0, colon).ToLower();
				key = StringHelper.Substring(name, colon + 1);
			}

			if (key.Equals("redirect"))
			{
				if (recordView != null)
				{
					result = recordView.GetWriter().L();
				}
			}
			else
			{
				if (key.Equals("buffer"))
				{
					if (recordView != null)
					{
						// Concatenating with an empty string turns the writer's result into text.
						result = "" + recordView.GetWriter().U();
					}
				}
			}
			
			return result;
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}

			ObjectList3 names = new ObjectList3();
			// The same four names are returned whatever the pattern.
			string[] attrNames = new string[] { "writefile", "header", "redirect", "statuscode" };
			for (int i = 0; i < attrNames.Length; i++)
			{
				names.Add(attrNames[i]);
			}

			return names;
		}
		public override void WriteAttr(string name, string value)
		{
			string tag = "";
			string key = name;
			int colon = name.IndexOf((char)':');
			if (colon != -1)
			{
				tag = StringHelper.Substring(name, 0, colon).ToLower();
				key = StringHelper.Substring(name, colon + 1);
			}

			// A header tag does not stop the dispatch. header:statuscode writes a header and also
			// takes the statuscode branch below.
			if (tag.Equals("header") && recordView != null)
			{
				recordView.GetWriter().L(key, value);
			}

			if (key.Equals("statuscode"))
			{
				if (recordView != null)
				{
					// The text is parsed as a long and narrowed to int, so 404 passes through
					// unchanged.
					recordView.GetWriter().n((int)(ValueConverter3.ParseLong(value)));
				}

			}
			else
			{
				if (key.Equals("statusdescription"))
				{
					if (recordView != null)
					{
						recordView.GetWriter().W(value);
					}

				}
				else
				{
					if (key.Equals("redirect"))
					{
						if (recordView != null)
						{
							try
							{
								recordView.GetWriter().k(value);
							}
							catch (System.IO.IOException ex)
							{
								throw new MirorelException("_response.redirect", "Could not redirect." + MailException.GetMessage(ex));
							}
						}

					}
					else
					{
						if (key.Equals("writefile"))
						{
							if (recordView != null)
							{
								// The path is resolved against the context before it goes to the
								// writer.
								string path = MirorelHelpers.ResolveFilePath(context, value);
								try
								{
									recordView.GetWriter().F(path);
								}
								catch (System.IO.IOException ex)
								{
									throw new MirorelException("_response.writefile", "Could not write the file to response." + MailException.GetMessage(ex));
								}
							}

						}
						else
						{
							if (key.Equals("writebase64"))
							{
								if (recordView != null)
								{
									// The value is decoded from base64 into bytes.
									byte[] bytes = Convert.FromBase64String(value);
									// Convert.FromBase64String runs before this try, so its
									// FormatException on invalid input is not wrapped.
									try
									{
										recordView.GetWriter().y(bytes, 0, bytes.Length);
									}
									catch (System.IO.IOException ex)
									{
										throw new MirorelException("_response.writebase64", "Could not write the file to response." + MailException.GetMessage(ex));
									}
								}

							}
							else
							{
								if (key.Equals("buffer"))
								{
									if (recordView != null)
									{
										// The value is parsed as a boolean before it is passed on.
										recordView.GetWriter().g(ValueConverter3.ParseBool(value));
									}

								}
								else
								{
									if (key.Equals("write"))
									{
										if (recordView != null)
										{
											// Text is encoded as UTF-8 before writing, so é
											// becomes two bytes.
											byte[] data = StringUtil.GetUtf8Bytes(value);
											try
											{
												recordView.GetWriter().y(data, 0, data.Length);
											}
											catch (System.IO.IOException ex)
											{
												throw new MirorelException("_response.write", "Could not write the data to response." + MailException.GetMessage(ex));
											}
										}

									}
								}
							}
						}
					}
				}
			}
		}

	}
}

/*
 * Sends one HTTP request through the shared component held in ro and records the outcome. A
 * non-empty PostString hands the work to ParseRequestBody instead. Otherwise, under a lock on the
 * component, the method resets per-request state, calls PrepareRequest and copies the URL and
 * header settings onto the component: conditional date, upload stream, redirects, authorization,
 * version, referer, accept, content type, cookies and extra headers. It then picks the verb and
 * body by comparing className with decoded constants. The transfer runs in a try block; on success
 * its body goes to parmsObj.HttpsBody before HandleResponse, and the finally block logs, writes
 * the request file and may reset headers.
 */
using System;
using DataAccess;
using MelmeTro.core.j2cs;
using nsoftware.IPWorksSSL;

namespace MelmeTro.core
{
	public partial class EHttpRequest2
	{
		/// <summary>
		/// className selects both how the body is built and which transfer call is made; it is
		/// compared case-insensitively, and the method may reassign it before the later comparisons
		/// read it.
		/// </summary>
		private void SendRequest(string className)
		{
			object protocol = null;
			EHTTPS eHttp;

			// A non-empty PostString hands the whole job to ParseRequestBody and returns, so none
			// of the component setup or transfer below happens in that case.
			if (!Utilities.IsNullOrEmpty(parmsObj.PostString))
			{
				this.ParseRequestBody(className);
				return;
			}

			protocol = this.ro;

			// eHttp is the same object as ro, cast so it can serve as the lock; concurrent calls
			// on the shared component are serialized across setup, transfer and logging.
			eHttp = (EHTTPS)protocol;
			lock (eHttp)
			{
				// Reset before the request so values from a previous call on the same object don't
				// remain; otherHeaders is recreated the same way.
				parmsObj.OriginalUrl = null;
				parmsObj.ResponseHeaders = new JavaHashtable();

				this.otherHeaders = new JavaHashtable();
				// PrepareRequest runs before SetURL, which reads requestUrl right after it.
				this.PrepareRequest();
				this.ro.SetURL(requestUrl);

				// Set the date of document in IfModiefied_Since field
				if (!Utilities.IsNullOrEmpty(this.ds_modified))
					this.ro.SetIfModifiedSince(this.ds_modified);

				// Specify data to upload
				if (parmsObj.UploadStream != null)
				{
					this.ro.SetUploadStream(parmsObj.UploadStream);
				}

				// Configure redirect handling if set
				if (this.follow != -1)
				{
					// A follow value of -1 leaves the component's own redirect setting untouched.
					this.ro.SetFollowRedirects(this.follow);
				}

				// Set basic authorization if configured
				if (!Utilities.IsNullOrEmpty(this.basic))
					this.ro.SetAuthorization(this.basic);

				// If http version configured set http version
				if (!Utilities.IsNullOrEmpty(this.protocolvs))
					this.ro.SetHTTPVersion(this.protocolvs);

				// Set referer if found
				if (!Utilities.IsNullOrEmpty(this.referer))
					this.ro.SetReferer(this.referer);

				// Set accept if found
				if (!Utilities.IsNullOrEmpty(parmsObj.RequestAccept))
					this.ro.SetAccept(parmsObj.RequestAccept);

				// Set content type if configure
				if (!Utilities.IsNullOrEmpty(parmsObj.RequestContentType))
					this.ro.SetContentType(parmsObj.RequestContentType);

				// If we have cookies to send configure them
				JavaEnumeration elem = (JavaEnumeration)this.cookies.Keys();
				// Clear_Cookies runs only when there are cookies to add; with an empty table the
				// component's cookie list is left as it was, and the enumeration taken above goes
				// unused.
				if (this.cookies.Size() > 0)
				{
					this.ro.Clear_Cookies();
					while (elem.HasMoreElements())
					{
						String key = (String)elem.NextElement();
						this.ro.Add_Cookies(key, this.cookies.Get(key));
					}
				}

				/**
				 * When Opened by URL......
				 */
				if (Converter.GetEqualsIgnoreCase(className, ResponseParser.DecodeStringAlternate(3, 333515688, 'x')))
				{
					// When postformat is empty or differs from the decoded constant, the
					// name-value pairs are appended to the URL as a query string and className is
					// replaced, so the method branches and the final transfer call below see the
					// new value.
					if (Utilities.IsNullOrEmpty(this.postformat) || !Converter.GetEqualsIgnoreCase(this.postformat, MelmeTro.Formatters.toitalic.Ⴃ(991548062, '\u008E', 4)))
					{
						className = TDS.Core.TDS_Token.DecodeCachedString(typeof(ResponseStream), 5, 1094166743);
						this.ro.SetURL(ConditionNormalizer2.ConcatOrReplace<string, string, string>(requestUrl, ReturnValueCommand.DecodeTableEntry(1079453048, 14, 3, 13L), this.BuildQueryString(this.namevaluepairs), 'ͺ', 784));
					}
				}

				// Additional request headers
				if (parmsObj.RequestHeaders != null && parmsObj.RequestHeaders.Size() > 0)
				{
					// Each header adds its name, a decoded separator, the value (or a decoded
					// fallback when the value is empty) and a decoded terminator.
					ByteBuffer sbHeaders = new ByteBuffer();
					JavaEnumeration nKeys = (JavaEnumeration)parmsObj.RequestHeaders.Keys();
					while (nKeys.HasMoreElements())
					{
						String sHeaderName = (String)nKeys.NextElement();
						String sHeaderValue = (String)parmsObj.RequestHeaders.Get(sHeaderName);

						sbHeaders.Append(sHeaderName);
						sbHeaders.Append(MIMEPart.Ⴃ(null, 1, 'ø', 278957395));

						if (!Utilities.IsNullOrEmpty(sHeaderValue))
							sbHeaders.Append(sHeaderValue);
						else
							sbHeaders.Append(ResponseParser.DecodeStringFromTable(2, 851953284, 'Ô'));

						sbHeaders.Append(DaemonDataSourceFactory.ResolveName('f', 8, 1485138182, typeof(Subsystem.ႷႨႭ)));
					}
					// The built text is cut to the range 0 to Length - 2 before it is set. When
					// there are no headers, a decoded constant replaces whatever other headers the
					// component had.
					this.ro.SetOtherHeaders(QueryFormatter.ExtractSegment<string>(ObjectHelper.ToText<object>(sbHeaders, 214, 'á'), 0, sbHeaders.Length - 2, 611, 602));
				}
				else
				{
					this.ro.SetOtherHeaders(ResponseParser.DecodeStringAlternate(5, 333513047, '§'));
				}

				// An explicit postData byte array wins; only when it is null is PostBody encoded
				// with configChar.
				byte[] bPostData = this.postData;
				if (bPostData == null)
					bPostData = Utilities.GetBytes(parmsObj.PostBody, configChar);

				/**
				 * Set the method type and the body based on the request type
				 **/
				if (Converter.GetEqualsIgnoreCase(className, ReturnValueCommand.DecodeTableEntry(1079454776, 6, 2, 9L)))
				{
					this.ro.SetHTTPMethod(ReturnValueCommand.DecodeTableEntry(1079453383, 18, 0, 11L));
					this.ro.SetPostDataB(bPostData);
				}
				else if (Converter.GetEqualsIgnoreCase(className, MIMEPart.Ⴃ(null, 3, '\'', 278957426)))
				{
					this.ro.SetHTTPMethod(ReturnValueCommand.DecodeTableEntry(1079453388, 15, 3, 1L));
					this.ro.SetPostDataB(bPostData);
				}
				else if (Converter.GetEqualsIgnoreCase(className, ResponseParser.DecodeStringAlternate(5, 333515694, 'ú')))
				{
					// Three sub-cases by postformat: name-value pairs on the URL with no body set,
					// a multipart body, or the default form body.
					if (Converter.GetEqualsIgnoreCase(this.postformat, MelmeTro.Formatters.toitalic.Ⴃ(991548050, '>', 8)))
					{
						this.ro.SetURL(ConditionNormalizer2.ConcatOrReplace<string, string, string>(requestUrl, ReturnValueCommand.DecodeTableEntry(1079453052, 4, 7, 11L), this.BuildQueryString(this.namevaluepairs), 'Ô', 190));
						this.ro.SetHTTPMethod(ReturnValueCommand.DecodeTableEntry(1079453738, 5, 3, 8L));
					}
					else if (Converter.GetEqualsIgnoreCase(this.postformat, ResponseParser.DecodeStringAlternate(6, 333517357, 'ã')))
					{
						// A boundary is created only when none exists, so repeated calls reuse the
						// same one in the content type.
						if (Utilities.IsNullOrEmpty(this.boundary))
							this.CreateBoundary();

						this.ro.SetHTTPMethod(ResponseParser.DecodeStringAlternate(6, 333513030, '['));
						this.ro.SetContentType(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(15L, null, 994160967, 5), this.boundary, StringResolver.DecodeString(0L, null, 994163255, 1), 'Ƀ', 553));

						// The earlier bPostData is discarded; the body is assembled from
						// multipartHeader, the encoded name-value pairs and a two-byte suffix,
						// each step growing the array with ResizeArray and copying at the old
						// length. Example: a 10-byte header and 30 bytes of fields give lengths
						// 10, 40, then 42.
						bPostData = new byte[0];
						int offset = this.multipartHeader.Length;
						bPostData = this.ResizeArray(bPostData, offset);
						this.CopyBytes(this.multipartHeader, bPostData, 0);

						if (this.namevaluepairs != null && this.namevaluepairs.Size() > 0)
						{
							byte[] fields = Utilities.GetBytes(this.BuildMultipartBody(this.namevaluepairs), configChar);
							offset = bPostData.Length;
							bPostData = this.ResizeArray(bPostData, bPostData.Length + fields.Length);
							this.CopyBytes(fields, bPostData, offset);
						}

						offset = bPostData.Length;
						bPostData = this.ResizeArray(bPostData, offset + 2);
						// Two bytes of value 45, the ASCII hyphen, end the body.
						byte[] dashes = new byte[2];
						dashes[0] = 45;
						dashes[1] = 45;
						this.CopyBytes(dashes, bPostData, offset);
						this.ro.SetPostDataB(bPostData);
					}
					else
					{
						this.ro.SetHTTPMethod(ResponseParser.DecodeStringAlternate(1, 333513025, 'Ê'));

						// Falls back to the query string of namevaluepairs only when neither
						// postData nor PostBody gave any bytes.
						if (bPostData == null || bPostData.Length == 0)
							bPostData = Utilities.GetBytes(this.BuildQueryString(this.namevaluepairs), configChar);

						// A content type already set, for instance from RequestContentType above,
						// is kept; the decoded default applies only when none is set.
						if (Utilities.IsNullOrEmpty(this.ro.GetContentType()))
							this.ro.SetContentType(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.ႷႨႤႨ), 7, 1094167068));

						this.ro.SetPostDataB(bPostData);
					}
				}
				else if (Converter.GetEqualsIgnoreCase(className, TDS.Core.TDS_Token.DecodeCachedString(typeof(SessionStatus), 6, 1094166740)))
				{
					// This branch also hands the component the path in localFile before setting
					// the method and body.
					this.ro.SetLocalFile(this.localFile);
					this.ro.SetHTTPMethod(ReturnValueCommand.DecodeTableEntry(1079453743, 23, 6, 5L));
					this.ro.SetPostDataB(bPostData);
				}
				else if (Converter.GetEqualsIgnoreCase(className, StringResolver.DecodeString(13L, null, 994164091, 8)))
				{
					this.ro.SetHTTPMethod(ResponseParser.DecodeStringFromTable(1, 851953392, '\u0080'));
					this.ro.SetPostDataB(bPostData);
				}
				else if (Converter.GetEqualsIgnoreCase(className, ResponseParser.DecodeStringFromTable(5, 851951801, 'ô')))
				{
					if (Utilities.IsNullOrEmpty(this.boundary))
						this.CreateBoundary();

					this.ro.SetHTTPMethod(ResponseParser.DecodeStringAlternate(3, 333513027, '0'));
					this.ro.SetContentType(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(15L, null, 994160963, 1), this.boundary, StringResolver.DecodeString(15L, null, 994163254, 0), 'Ƶ', 479));

					// Same assembly as the multipart case above, except that TrailerData, when
					// present, is inserted between the fields and the final two bytes.
					byte[] multipartData = new byte[0];
					int offset = this.multipartHeader.Length;
					multipartData = this.ResizeArray(multipartData, offset);
					this.CopyBytes(this.multipartHeader, multipartData, 0);

					if (this.namevaluepairs != null && this.namevaluepairs.Size() > 0)
					{
						byte[] fields = Utilities.GetBytes(this.BuildMultipartBody(this.namevaluepairs), configChar);
						offset = multipartData.Length;
						multipartData = this.ResizeArray(multipartData, multipartData.Length + fields.Length);
						this.CopyBytes(fields, multipartData, offset);
					}

					if (parmsObj.TrailerData != null && parmsObj.TrailerData.Length > 0)
					{
						offset = multipartData.Length;
						multipartData = this.ResizeArray(multipartData, multipartData.Length + parmsObj.TrailerData.Length);
						this.CopyBytes(parmsObj.TrailerData, multipartData, offset);
					}

					offset = multipartData.Length;
					multipartData = this.ResizeArray(multipartData, offset + 2);
					byte[] dashes = new byte[2];
					dashes[0] = 45;
					dashes[1] = 45;
					this.CopyBytes(dashes, multipartData, offset);
					this.ro.SetPostDataB(multipartData);
				}

				bool failed = false;
				// sUrl is read before the try so it holds a value even when logging is skipped.
				String sUrl = this.ro.GetURL();
				try
				{
					// Set inside the try so a failure here is handled like a transfer failure.
					this.ro.SetTransferredDataLimit(parmsObj.TransferredDataLimit);

					if (!Utilities.IsNullOrEmpty(parmsObj.Ctx))
					{
						sUrl = this.ro.GetURL();
						// The URL goes through MaskPasswords before it reaches the log.
						sUrl = this.MaskPasswords(sUrl);

						if (!Utilities.IsNullOrEmpty(parmsObj.LogName))
						{
							AsyncLogger.Instance(parmsObj.Ctx).Log(2, MIMEPart.Ⴃ(null, 7, '¨', 278967159),
								new string[] { parmsObj.LogName, InfoConsts.ToUpperText<string>(className, 275, 'Ī'), sUrl });
						}
						else
						{
							AsyncLogger.Instance(parmsObj.Ctx).Log(2, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675263978),
								new string[] { InfoConsts.ToUpperText<string>(className, 821, '̌'), sUrl });
						}
					}

					// Three decoded names select Get, Head or Put; any other className, including
					// values not matched by the body branches above, falls through to Post.
					if (Converter.GetEqualsIgnoreCase(className, TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlInitialHandshakePacket), 1, 1094166739)))
					{
						ro.Get(ro.GetURL());
					}
					else if (Converter.GetEqualsIgnoreCase(className, DaemonDataSourceFactory.ResolveName('ì', 2, 1485139718, typeof(ServiceStatus))))
					{
						ro.Head(ro.GetURL());
					}
					else if (Converter.GetEqualsIgnoreCase(className, MIMEPart.Ⴃ(null, 8, '³', 278957433)))
					{
						ro.Put(ro.GetURL());
					}
					else
					{
						ro.Post(ro.GetURL());
					}

					// HttpsBody is filled before HandleResponse, and both run only when the
					// transfer did not throw.
					parmsObj.HttpsBody = this.ro.GetTransferredDataB();
					this.HandleResponse();
				}
				catch (Exception e)
				{
					String msg = Utilities.GetExceptionMessage(e);
					// failed keeps the finally block from resetting headers after an error; the
					// exception is reported through ShowException rather than rethrown.
					failed = true;
					ShowException(msg, true, e);
				}
				finally
				{
					// This logging runs on success and failure alike, reading the status line and
					// configuration from the component as it stands.
					if (!Utilities.IsNullOrEmpty(parmsObj.Ctx))
					{
						if (!Utilities.IsNullOrEmpty(parmsObj.LogName))
						{
							AsyncLogger.Instance(parmsObj.Ctx).Log(2, ResponseParser.DecodeStringAlternate(2, 333518243, '\u001D'),
								new string[] { parmsObj.LogName, this.ro.GetStatusLine(), this.ro.Config(MelmeTro.Formatters.toitalic.Ⴃ(991547961, '®', 1)) });
						}
						else
						{
							AsyncLogger.Instance(parmsObj.Ctx).Log(2, ConnectionOption.DecodeString(13, 1116023454, 2),
								new string[] { this.ro.GetStatusLine(), this.ro.Config(MelmeTro.Formatters.toitalic.Ⴃ(991547962, 'g', 2)) });
						}

						// Level 3 detail writes two entries: the request (auth scheme, user,
						// password passed through ReplaceWithPattern, configuration, post body)
						// and then the response (status line, headers, body).
						if (this.logLevel >= 3)
						{
							ByteBuffer sb = new ByteBuffer();

							if (!Utilities.IsNullOrEmpty(parmsObj.LogName))
								sb.Append(MelmeTro.Formatters.toitalic.Ⴃ(991548358, '\u001D', 4)).Append(parmsObj.LogName).Append(MelmeTro.Formatters.toitalic.Ⴃ(991548373, '×', 7));

							sb.Append(ResponseParser.DecodeStringAlternate(4, 333517947, '\r'));
							sb.Append(ReturnValueCommand.DecodeTableEntry(1079453055, 3, 0, 14L)).Append(this.ro.GetAuthScheme());
							sb.Append(ConnectionOption.DecodeString(2, 1116024036, 2)).Append(this.ro.GetUser());
							sb.Append(ConnectionOption.DecodeString(0, 1116024046, 3)).Append(Utilities.ReplaceWithPattern(this.ro.GetPassword(), TDS.Core.TDS_Token.DecodeCachedString(typeof(ControlMarginFunction), 1, 1094158639), ResponseParser.DecodeStringFromTable(3, 851956683, '!'))).Append(DaemonDataSourceFactory.ResolveName('i', 3, 1485138189, typeof(Endpoint)));

							// Extra text is added for auth scheme 4 when neither user nor password
							// is set, and more when the status code is 401.
							if (this.ro.GetAuthScheme() == 4 && Utilities.IsNullOrEmpty(this.ro.GetUser()) && Utilities.IsNullOrEmpty(this.ro.GetPassword()))
							{
								sb.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 8, 675265452));
								if (parmsObj.StatusCode == 401)
									sb.Append(ResponseParser.DecodeStringFromTable(7, 851953315, '§'));
							}

							if (this.ro.GetAuthScheme() == 5)
								sb.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlConstantColumn), 8, 1094167225)).Append(this.ro.Config(DaemonDataSourceFactory.ResolveName('b', 7, 1485143472, typeof(Community.CsharpSqlite.Sqlite3.Index)))).Append(DaemonDataSourceFactory.ResolveName(' ', 2, 1485138188, typeof(Community.CsharpSqlite.SQLiteClient.SqliteDataReader)));

							sb.Append(this.MaskPasswords(this.ro.Config(MIMEPart.Ⴃ(null, 8, '\u0093', 278966368))));

							byte[] b = this.ro.GetPostDataB();
							// The post body is replaced by a decoded constant when suppressPostLog
							// is set, and passed through FormatLogData when MaskLogData is true.
							if (b != null && !this.suppressPostLog)
								sb.Append(parmsObj.MaskLogData ? this.FormatLogData(Utilities.GetString(b), true) : Utilities.GetString(b));
							else
								sb.Append(ConnectionOption.DecodeString(13, 1116024824, 4));

							sb.Append(DaemonDataSourceFactory.ResolveName('Ñ', 8, 1485138182, typeof(nsoftware.IPWorksEncrypt.DefaultEOpenPGPEvents)));
							AsyncLogger.Instance(parmsObj.Ctx).Log(3, ObjectHelper.ToText<object>(sb, 688, 'ʇ'));

							// Length is reset so the same buffer builds the response entry.
							sb.Length = 0;
							if (!Utilities.IsNullOrEmpty(parmsObj.LogName))
								sb.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.Formatters.toitalic.Ⴃ(991548353, '\u0012', 3), parmsObj.LogName, MelmeTro.Formatters.toitalic.Ⴃ(991548374, 'a', 4), 'ǽ', 407));

							sb.Append(ConnectionOption.DecodeString(8, 1116023457, 5)).Append(this.ro.GetStatusLine()).Append(DaemonDataSourceFactory.ResolveName('°', 5, 1485138187, typeof(NotSupportException))).Append(this.ro.GetTransferredHeaders());

							// The response body is logged through MaskPasswords unless
							// SkipResponseBodyLog is set.
							if (!parmsObj.SkipResponseBodyLog)
							{
								b = this.ro.GetTransferredDataB();
								if (b != null)
									sb.Append(this.MaskPasswords(Utilities.GetString(b)));
							}

							AsyncLogger.Instance(parmsObj.Ctx).Log(3, ObjectHelper.ToText<object>(sb, 103, 'P'));
						}
					}

					// WriteRequestFile runs even after a failure, whenever RequestFile is set.
					if (!Utilities.IsNullOrEmpty(parmsObj.RequestFile))
						this.WriteRequestFile(this.ro, className);

					// Headers are reset only after a successful transfer, so after an error the
					// component keeps the settings made above.
					if (!failed && parmsObj.ResetHeadersAfterRequest)
						this.ro.ResetHeaders();
				}
			}
		}
		// Type keys of the string decoders (typeof only), declared empty.
		internal class ႭႭ { }
	}
}

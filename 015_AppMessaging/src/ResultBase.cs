/*
 * Gathers TLS certificate details, SSL status messages, log lines and errors from connection
 * callbacks, and writes them as named fields on a RequestContext3. Finish and FinishWithPair both
 * write SSL info (unless disabled) and then errors before pushing results; they differ only in the
 * push call. The static methods check a received certificate against the sslcert setting and log
 * the decision to the configured log file. ProcessResult wraps the overridable ProcessResultCore
 * and holds a logger open for that call when verbosity is above 1 and a log file is set.
 */
using System;
using System.Text;

namespace App.Messaging
{
	internal class ResultBase
	{
		/// <summary>
		/// Descriptor fragments for the inputs and outputs used here; names such as showlog,
		/// sslcert, log#, error# and ssl:status# match the keys read and written below.
		/// </summary>
		public const string ShowLogDescriptor = "<input name=showlog             desc='Whether to return the list of log messages generated during the operation.' value='FALSE,TRUE' default='FALSE'/>";

		public const string SslCertDescriptor = "<input name=sslcert             desc='The SSL certificate to be accepted from the server. Any other certificate will be rejected. This can take the form of a full PEM certificate, the path to a file containing the certificate, the public key, the MD5 thumbprint, or the SHA-1 thumbprint. If not specified any valid certificate will be accepted.' def='TRUSTED'/><input name=showsslstatus       desc='Whether to return the list of SSL status messages.' values='FALSE,TRUE' default='FALSE'/>";

		public const string LogOutputDescriptor = "<output name=log#                desc='The log for all the communication between the client and the server. Only returned if &apos;showlog&apos; is TRUE.'/>";

		public const string ErrorOutputDescriptor = "<output name=error#              desc='List of any nonfatal errors encountered during the operation.'/>";

		public const string SslOutputDescriptor = "<output name=ssl:issuer          desc='The issuer of the SSL certificate.' /><output name=ssl:subject         desc='The subject of the SSL certificate.' /><output name=ssl:effectivedate    desc='A date before which the certificate is not valid.'/><output name=ssl:expirationdate   desc='A date after which the certificate is not valid.'/><output name=ssl:issuer           desc='The issuer of the SSL certificate.' /><output name=ssl:publickey        desc='The public key of the certificate.'/><output name=ssl:serialnum        desc='The serial number of the certificate encoded as a String.'/><output name=ssl:status#          desc='Shows the progress of the secure connection. Only returned if &apos;showsslstatus&apos; is TRUE.'/><output name=ssl:subject          desc='The subject of the SSL certificate.' />";

		protected internal RequestContext3 ResultWriter;

		/// <summary>
		/// Raw certificate bytes saved by OnCertificateReceived and parsed by WriteSslInfo.
		/// </summary>
		protected internal byte[] ResultBytes;

		private String effectiveDate;

		private String expirationDate;

		private String issuer;

		private String subject;

		private String serialNumber;

		protected internal ObjectList3 sslStatusMessages = new ObjectList3();

		protected internal ObjectList3 ErrorLines = new ObjectList3();

		/// <summary>
		/// Starts true and, in this class, is changed only by OnCertificateReceived; WriteErrors
		/// writes error lines only once it is false.
		/// </summary>
		protected internal bool Succeeded = true;

		private bool includeSslInfo = true;

		public void SetIncludeSslInfo(bool value)
		{
			this.includeSslInfo = value;
		}

		public bool GetIncludeSslInfo()
		{
			return this.includeSslInfo;
		}

		public void Finish()
		{
			if (this.includeSslInfo)
			{
				this.WriteSslInfo();
			}
			this.WriteErrors();
			this.ResultWriter.PushResults();
		}

		public void FinishWithPair(string title, string value)
		{
			if (this.includeSslInfo)
			{
				this.WriteSslInfo();
			}
			this.WriteErrors();
			this.ResultWriter.PushWithTitle(title, value);
		}

		/// <summary>
		/// Certificate fields are parsed only on the first call, while subject is still null, and
		/// are cached for later calls; no certificate fields are written when no bytes were
		/// received. Status lines are written only when showsslstatus parses as true.
		/// </summary>
		public void WriteSslInfo()
		{
			if (this.ResultBytes != null && this.ResultBytes.Length != 0)
			{
				if (this.subject == null)
				{
					SslCertificate certificate = new SslCertificate();
					certificate.Import(this.ResultBytes);
					this.effectiveDate = certificate.GetEffectiveDateString();
					this.issuer = certificate.GetIssuer();
					this.serialNumber = certificate.GetSerialNumber();
					this.expirationDate = certificate.GetExpirationDateString();
					this.subject = certificate.GetSubject();
				}
				this.ResultWriter.SetField("ssl:effectivedate", this.effectiveDate);
				this.ResultWriter.SetField("ssl:expirationdate", this.expirationDate);
				this.ResultWriter.SetField("ssl:issuer", this.issuer);
				this.ResultWriter.SetField("ssl:subject", this.subject);
				this.ResultWriter.SetField("ssl:serialnum", this.serialNumber);
			}
			if (!StringUtil.IsNullOrEmpty(this.ResultWriter.GetValue("showsslstatus")) && ValueConverter3.ParseBool(this.ResultWriter.GetValue("showsslstatus")) && this.sslStatusMessages != null)
			{
				for (int i = 0; i < this.sslStatusMessages.Size(); i++)
				{
					this.ResultWriter.SetField("ssl:status#", (string)this.sslStatusMessages.Get(i));
				}
			}
		}

		public void WriteErrors()
		{
			if (this.ErrorLines != null && !this.Succeeded)
			{
				// Each collected error becomes one error# field, in the order the errors arrived.
				for (int i = 0; i < this.ErrorLines.Size(); i++)
				{
					this.ResultWriter.SetField("error#", (string)this.ErrorLines.Get(i));
				}
			}
		}

		/// <summary>
		/// Both logging helpers swallow every exception, so a logging failure never changes a
		/// certificate decision.
		/// </summary>
		public static void LogCertCheck(RequestContext3 context, string expected, byte[] certificate, bool accepted)
		{
			try
			{
				ResultBase.LogCertAccepted(context.GetValue("logfile"), expected, certificate, accepted);
			}
			catch (Exception)
			{
			}
		}

		public static void LogCertAccepted(string logFile, string expected, byte[] certificate, bool accepted)
		{
			try
			{
				if (!StringUtil.IsNullOrEmpty(logFile))
				{
					Logger logger = Logger.Get(logFile);
					if (logger != null)
					{
						// Logged at level 4, with the received certificate in Base64.
						logger.LogFormat(4, "User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}", new string[] { expected, StringUtil.ToBase64(certificate), StringUtil.BoolToString(accepted) });
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// With no context, the caller's trusted flag is returned unchanged; otherwise the sslcert
		/// and logfile values are passed to CheckCertificate.
		/// </summary>
		public static bool VerifyCertificate(RequestContext3 context, byte[] certificate, bool trusted)
		{
			bool result = trusted;
			if (context == null)
			{
				return result;
			}
			string text = context.GetValue("sslcert");
			string text2 = context.GetValue("logfile");
			return ResultBase.CheckCertificate(text, text2, certificate, trusted);
		}

		/// <summary>
		/// Tries the expected value as several forms in order. No value or "trusted" (any case)
		/// returns the caller's flag, and "*" accepts any certificate. It then tries MD5 and SHA-1
		/// thumbprints, an RSA public key PEM and a certificate PEM; anything else is imported as a
		/// certificate and compared byte for byte. An exception makes the result false, and the
		/// outcome is logged at every exit.
		/// </summary>
		public static bool CheckCertificate(string expected, string logFile, byte[] certificate, bool trusted)
		{
			bool flag = trusted;
			string text = "";
			try
			{
				text = expected;
				if (text == null || text.Length <= 0 || text.ToLower().Equals("trusted"))
				{
					ResultBase.LogCertAccepted(logFile, text, certificate, flag);
					return flag;
				}
				if (text.Equals("*"))
				{
					ResultBase.LogCertAccepted(logFile, text, certificate, true);
					return true;
				}
				SslCertificate ly = new SslCertificate();
				ly.Import(certificate);
				string text2 = "";
				// Spaces and colons are removed before the case-insensitive comparison, so
				// "ab:cd:ef" and "ABCDEF" match the same thumbprint.
				text2 = text.Replace(" ", "").Replace(":", "");
				if (StringHelper.EqualsIgnoreCase(text2, ly.GetMd5Thumbprint()))
				{
					flag = true;
				}
				else if (StringHelper.EqualsIgnoreCase(text2, ly.GetSha1Thumbprint()))
				{
					flag = true;
				}
				else if (text.StartsWith("-----BEGIN RSA PUBLIC KEY-----"))
				{
					// Rebuilds the PEM lines from a value whose line breaks became spaces. Each
					// space turns into CRLF, the words of the BEGIN and END markers are rejoined,
					// a leading CR or LF is dropped and a trailing CRLF is ensured; the text must
					// then equal GetPublicKeyPem exactly.
					string text3 = text.Replace(" ", "\r\n");
					text3 = text3.Replace("\r\nRSA\r\nPUBLIC\r\n", " RSA PUBLIC ");
					if (text3.StartsWith("\r"))
					{
						text3 = StringHelper.Substring(text3, 1);
					}
					if (text3.StartsWith("\n"))
					{
						text3 = StringHelper.Substring(text3, 1);
					}
					if (!text3.EndsWith("\r\n"))
					{
						text3 += "\r\n";
					}
					if (ly.GetPublicKeyPem().Equals(text3))
					{
						flag = true;
					}
				}
				else if (text.StartsWith("-----BEGIN CERTIFICATE-----"))
				{
					// Both sides are compared as ASCII bytes after removing spaces and CRLF pairs,
					// with the received certificate bytes converted to a string first; a length
					// difference fails without scanning.
					byte[] bytes = new ASCIIEncoding().GetBytes(text.Replace(" ", "").Replace("\r\n", ""));
					byte[] bytes2 = new ASCIIEncoding().GetBytes(StringUtil.GetString(certificate).Replace(" ", "").Replace("\r\n", ""));
					flag = true;
					if (bytes.Length != bytes2.Length)
					{
						flag = false;
					}
					else
					{
						for (int i = 0; i < bytes2.Length; i++)
						{
							if (bytes2[i] != bytes[i])
							{
								flag = false;
								break;
							}
						}
					}
				}
				else
				{
					flag = true;
					ly = new SslCertificate();
					// Here Import takes the expected value as text, and its raw bytes must equal
					// the received certificate exactly.
					ly.Import(text);
					if (ly.GetRawData().Length != certificate.Length)
					{
						flag = false;
					}
					else
					{
						for (int j = 0; j < certificate.Length; j++)
						{
							if (certificate[j] != ly.GetRawData()[j])
							{
								flag = false;
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				flag = false;
			}
			ResultBase.LogCertAccepted(logFile, text, certificate, flag);
			return flag;
		}

		public void OnPlainStatus(string host, int code, string description)
		{
		}

		public void OnHeader(string field, string value)
		{
		}

		/// <summary>
		/// Messages become log# fields only when showlog parses as true; exceptions are swallowed,
		/// so this handler never throws to its caller.
		/// </summary>
		public void OnLog(int level, string message)
		{
			try
			{
				if (!StringUtil.IsNullOrEmpty(this.ResultWriter.GetValue("showlog")) && ValueConverter3.ParseBool(this.ResultWriter.GetValue("showlog")))
				{
					this.ResultWriter.SetField("log#", message);
				}
			}
			catch (Exception)
			{
			}
		}

		public void OnConnectionClosed(int code)
		{
		}

		public void OnTransferProgress(int direction, long bytesTransferred, int percentDone)
		{
		}

		public void OnTransferLog(int direction, long bytesTransferred, int percentDone, string text)
		{
		}

		public void OnStartTransfer(int direction)
		{
		}

		/// <summary>
		/// Only the description is kept, and it reaches the result only if Succeeded has become
		/// false.
		/// </summary>
		public void OnError(int code, string description)
		{
			this.ErrorLines.Add(description);
		}

		public void OnWarning(string message)
		{
		}

		/// <summary>
		/// accept is an in/out flag: accept[0] comes in as the trusted flag and is replaced by the
		/// sslcert check, which also sets Succeeded. The bytes are kept for WriteSslInfo. An
		/// exception is swallowed and can leave both unchanged.
		/// </summary>
		public void OnCertificateReceived(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			try
			{
				this.Succeeded = (accept[0] = ResultBase.VerifyCertificate(this.ResultWriter, certificate, accept[0]));
				this.ResultBytes = certificate;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Every message is kept for ssl:status# output. It is also logged at level 5 when a log
		/// file is set, tagged with the connection id when one is given.
		/// </summary>
		public void OnSslStatus(string message)
		{
			this.sslStatusMessages.Add(message);
			try
			{
				string text = this.ResultWriter.GetValue("logfile");
				if (!StringUtil.IsNullOrEmpty(text))
				{
					Logger logger = Logger.Get(text);
					if (!StringUtil.IsNullOrEmpty(this.ResultWriter.GetValue("connectionid")))
					{
						logger.LogFormat(5, "[Connection {0}] [SSLStatus]: {1}", new string[] { this.ResultWriter.GetValue("connectionid"), message });
					}
					else
					{
						logger.LogFormat(5, "[SSLStatus]: {1}", new string[] { this.ResultWriter.GetValue("connectionid"), message });
					}
				}
			}
			catch (MirorelException)
			{
			}
		}

		/// <summary>
		/// The logger is created only when verbosity parses above 1 (default 1) and a log file is
		/// set, and it is released in finally even if ProcessResultCore throws.
		/// </summary>
		public void ProcessResult(RequestContext3 context)
		{
			string text = context.GetValue("logfile");
			int level = StringUtil.ParseInt(context.GetValue("verbosity"), 1);
			Logger logger = null;
			if (level > 1 && !StringUtil.IsNullOrEmpty(text))
			{
				logger = Logger.GetOrCreate(text, level, null);
			}
			try
			{
				this.ProcessResultCore(context);
			}
			finally
			{
				if (logger != null)
				{
					Logger.Release(logger.GetKey());
				}
			}
		}

		/// <summary>
		/// Empty here; derived classes override it to do their work inside ProcessResult's logger
		/// scope.
		/// </summary>
		protected virtual void ProcessResultCore(RequestContext3 context)
		{
		}
	}
}

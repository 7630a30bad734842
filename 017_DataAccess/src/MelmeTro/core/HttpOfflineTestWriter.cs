/*
 * Records one HTTP exchange as an entry in an offline test file, with all state held in a shared
 * OfflineTestFileOptions object. Captured traffic enters through HandleTransfer, which appends
 * incoming body bytes to ResponseLineData, and HandleEndTransfer, which stores headers and the
 * posted body and then calls Write. WriteVerifierRequest skips capture: it fills ResponseLineData
 * with a synthetic body and calls Write directly. Write builds a marker buffer that names the line
 * range of each block and a data buffer that holds the blocks, appends both to HttpTestFile and
 * advances CurrentLineIndex, so entries must be written one after another against the same
 * options.
 */
using System;
using System.Text;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	public class HttpOfflineTestWriter
	{
		/// <summary>
		/// Options shared with the caller; Write reads the captured data from it and writes back
		/// CurrentLineIndex and a reset ResponseLineData.
		/// </summary>
		private OfflineTestFileOptions options_Renamed_Field;
		
		
		public HttpOfflineTestWriter(OfflineTestFileOptions options)
		{
			this.options_Renamed_Field = options;
		}
		
		public static void  WriteVerifierRequest(OfflineTestFileOptions options, string url, string verifier, string localhost, int localPort)
		{
			options.RequestHeadersData = "";
			
			object[] data = new object[]{
  				"oauth_verifier=",
				verifier, 
				"&oauth_token=", 
				localhost,
				":",
				localPort,
				""
			};
			
			options.ResponseLineData = new MIRORELByteBuffer(string.Concat(data));
			
			new HttpOfflineTestWriter(options).Write(url, "POST", "");
		}
		
		/// <summary>
		/// Only direction 1 is handled; its bytes accumulate in ResponseLineData until Write reads
		/// and resets the buffer.
		/// </summary>
		public void  HandleTransfer(int direction, byte[] text, int offset, int length)
		{
			if (direction == 1)
			{
				try
				{					
					options_Renamed_Field.ResponseLineData.Append(text, offset, length);
				}
				catch (MIRORELException e)
				{
				}
			}
		}
		
		/// <summary>
		/// Acts only for direction 1, after the transfer's body bytes have been gathered by
		/// HandleTransfer, so Write sees the complete response.
		/// </summary>
		public void  HandleEndTransfer(nsoftware.IPWorksSSL.EHTTPS http, string charset, int direction)
		{
			object logRequestData;
			System.ICloneable logResponseData;	
			if (direction == 1)
			{
				logRequestData = http.Config("LogRequestData");
				logResponseData = http.GetTransferredHeaders();
				
				// Header logs use "\n" line breaks, so they are converted to LineSeparator here;
				// Write later counts header lines by splitting on LineSeparator.
				if (!string.Equals(options_Renamed_Field.LineSeparator, "\n"))
				{
					logRequestData = Utilities.ReplaceString((System.String) logRequestData, "\n", options_Renamed_Field.LineSeparator);
					logResponseData = Utilities.ReplaceString((System.String) logResponseData, "\n", options_Renamed_Field.LineSeparator);
				}
				
				options_Renamed_Field.RequestHeadersData = Utilities.ToUpperCase((string) logRequestData);
				options_Renamed_Field.ResponseHeaderData = Utilities.ToUpperCase((string) logResponseData);				
				
				try
				{
					if (options_Renamed_Field.EncoderRequest)
					{					
						// With EncoderRequest the raw post bytes are stored as Base64; otherwise
						// they are decoded with the transfer's charset.
						options_Renamed_Field.RequestLinesData = Utilities.BASE64Encode(http.GetPostDataB());
					}
					else
					{
						options_Renamed_Field.RequestLinesData = Utilities.GetString(http.GetPostDataB(), charset);
					}
				}
				catch (MIRORELException e)
				{
				}
				
				Write(http.GetURL(), http.GetHTTPMethod(), http.GetStatusLine());
			}
		}
		
		/// <summary>
		/// Line numbers are tracked from CurrentLineIndex: each written block adds 2, then spans
		/// its line count. Example: index 10 and 3 request-header lines give lineNum 12, marker
		/// "REQUEST_HEADERS_BLOCKSTART_12_END14", and lineNum 14.
		/// </summary>
		public void Write(string url, string method, string statusLine)
		{
			// A hide flag suppresses a block only when it has a value and that value is true; null
			// counts as not hidden.
			bool? hideRequestFromLogfile = options_Renamed_Field.hideRequestFromLogfile;
			bool? hideResponseFromLogfile = options_Renamed_Field.hideResponseFromLogfile;
			ByteBuffer offlineOutput = new ByteBuffer();
			ByteBuffer offlineOutput2 = new ByteBuffer();
			int lineNum = options_Renamed_Field.CurrentLineIndex;
			int totalLines = 0;
			
			if (options_Renamed_Field.ValidateHttpMethod)
			{
				offlineOutput.Append("HTTP\r\n");
				offlineOutput.Append(method);
			}
			
			if (options_Renamed_Field.RequestHeaders)
			{
				if (!(hideRequestFromLogfile.HasValue && hideRequestFromLogfile.Value))
				{
					lineNum += 2;
					totalLines = Utilities.SplitString(options_Renamed_Field.RequestHeadersData, options_Renamed_Field.LineSeparator).Length;
					
					int end;
					
					if (offlineOutput.Length > 0)
						offlineOutput.Append("\r\n");
					
					end = lineNum + totalLines - 1;
					
					offlineOutput.Append("\r\nREQUEST_HEADERS_BLOCKSTART_").Append(lineNum).Append("_END").Append(end);
					
					// Each block in the data buffer ends with its own LineSeparator plus one more
					// from outputVal.
					offlineOutput2.Append(options_Renamed_Field.RequestHeadersData).Append(options_Renamed_Field.LineSeparator);
					
					lineNum = end;
					
					outputVal(options_Renamed_Field, offlineOutput2);
				}
			}
			
			if (options_Renamed_Field.RequestLines)
			{
				// A null or empty request body writes no block and leaves lineNum unchanged.
				if (!Utilities.IsNullOrEmpty(options_Renamed_Field.RequestLinesData))
				{
					if (!(hideRequestFromLogfile.HasValue && hideRequestFromLogfile.Value))
					{
						lineNum += 2;
						totalLines = Utilities.SplitString(options_Renamed_Field.RequestLinesData, options_Renamed_Field.LineSeparator).Length;
						
						int start = lineNum;
						int end;
						
						if (offlineOutput.Length > 0)
							offlineOutput.Append("\r\n");
						
						end = lineNum + totalLines - 1;
						
						offlineOutput.Append("REQUEST_LINES_BLOCKSTART_").Append(start).Append("_END").Append(end);
						
						lineNum = end;
						
						string requestLinesType = "";
						string logStatusLine = Utilities.ToUpperCase(options_Renamed_Field.RequestLinesData);
						
						if (logStatusLine.StartsWith("GRANT_TYPE=REFRESH_TOKEN"))
						{
							requestLinesType = "";
						}
						else if (logStatusLine.StartsWith("") || logStatusLine.StartsWith(""))
						{
							requestLinesType = "";
						}
						
						offlineOutput.Append("").Append("").Append(requestLinesType);
						
						if (options_Renamed_Field.EncoderRequest)
						{
							if (offlineOutput.Length > 0)
								offlineOutput.Append("\r\n");
							
							offlineOutput.Append("");
						}
						
						// logStatusLine is already upper-cased, so a plain body is stored upper-cased;
						// an encoded body is stored as produced.
						offlineOutput2.Append(options_Renamed_Field.EncoderRequest ? options_Renamed_Field.RequestLinesData : Utilities.ToUpperCase(logStatusLine)).Append(options_Renamed_Field.LineSeparator);
						
						outputVal(options_Renamed_Field, offlineOutput2);
					}
				}
			}
			
			if (options_Renamed_Field.StatusCode)
			{
				// The status code is the second token, for example "200" from "HTTP/1.1 200 OK";
				// with fewer than two tokens nothing is written.
				string[] statusLineSplit = Utilities.SplitString(statusLine, true, " ");
				
				if (statusLineSplit.Length >= 2)
				{
					if (offlineOutput.Length > 0)
						offlineOutput.Append("\r\n");
					
					offlineOutput.Append("").Append(statusLineSplit[1]);
				}
			}
			
			if (offlineOutput.Length > 1)
				offlineOutput.Append("\r\n");
			
			offlineOutput.Append("");
			
			if (options_Renamed_Field.ResponseHeaders)
			{
				if (!Utilities.IsNullOrEmpty(options_Renamed_Field.ResponseHeaderData))
				{
					if (!(hideResponseFromLogfile.HasValue && hideResponseFromLogfile.Value))
					{
						lineNum += 2;
						totalLines = Utilities.SplitString(options_Renamed_Field.ResponseHeaderData, options_Renamed_Field.LineSeparator).Length;
						
						int end;
						
						if (offlineOutput.Length > 0)
							offlineOutput.Append("\r\n");
						
						end = lineNum + totalLines - 1;
						
						offlineOutput.Append("\r\nRESPONSE_HEADERS_BLOCKSTART_").Append(lineNum).Append("_END").Append(end);
						
						offlineOutput2.Append(options_Renamed_Field.ResponseHeaderData).Append(options_Renamed_Field.LineSeparator);
						
						lineNum = end;
						
						outputVal(options_Renamed_Field, offlineOutput2);
					}
				}
			}
			
			if (options_Renamed_Field.ResponseLines && !(hideResponseFromLogfile.HasValue && hideResponseFromLogfile.Value))
			{
				string responseLinesData = "[HIDDEN]";
				if (options_Renamed_Field.EncoderResponse)
				{
					try
					{
						// ResponseLineData is read once here, as Base64 or as decoded text, before
						// the buffer is reset.
						responseLinesData = Utilities.BASE64Encode(options_Renamed_Field.ResponseLineData.GetBytes());
					}
					catch (MIRORELException sb)
					{
					}
				}
				else
				{
					responseLinesData = Utilities.GetString(options_Renamed_Field.ResponseLineData.GetBytes());
				}
				
				// Reset happens on both paths, including the else branch below, so the next
				// exchange starts with an empty response buffer.
				options_Renamed_Field.ResponseLineData.Reset();
				
				if (options_Renamed_Field.EncoderResponse)
				{
					if (offlineOutput.Length > 0)
						offlineOutput.Append("\r\n");
					
					offlineOutput.Append("");
				}
				
				if (string.Equals(Utilities.ToUpperCase(responseLinesData), ""))
				{
					if (offlineOutput.Length > 0)
						offlineOutput.Append("\r\n");
					
					offlineOutput.Append("");
				}
				else
				{
					lineNum += 2;
					
					// CR and LF are removed before counting, so the line count comes only from
					// LineSeparator occurrences that remain; a separator made of CR or LF leaves a
					// count of 1.
					responseLinesData = Utilities.ReplaceString(responseLinesData, "\n", "");
					responseLinesData = Utilities.ReplaceString(responseLinesData, "\r", "");
					
					totalLines = Utilities.SplitString(responseLinesData, options_Renamed_Field.LineSeparator).Length;
					
					int start = lineNum;
					int end;
					
					if (offlineOutput.Length > 0)
						offlineOutput.Append("\r\n");
					
					end = lineNum + totalLines - 1;
					
					offlineOutput.Append("RESPONSE_LINES_BLOCKSTART_").Append(start).Append("_END").Append(end);
					
					// Unless EncoderResponse is set, the response body is stored upper-cased, as
					// the request body is.
					offlineOutput2.Append(options_Renamed_Field.EncoderResponse ? responseLinesData : Utilities.ToUpperCase(responseLinesData)).Append(options_Renamed_Field.LineSeparator);
					
					outputVal(options_Renamed_Field, offlineOutput2);
					
					lineNum = end;
				}
			}
			else
			{
				options_Renamed_Field.ResponseLineData.Reset();
			}
			
			if (options_Renamed_Field.IgnoreOrder)
			{
				if (offlineOutput.Length > 0)
					offlineOutput.Append("\r\n");
				
				offlineOutput.Append("");
			}
			
			if (options_Renamed_Field.CaseSensitive)
			{
				if (offlineOutput.Length > 0)
					offlineOutput.Append("\r\n");
				
				offlineOutput.Append("");
			}
			
			if (options_Renamed_Field.ValidateUrl)
			{
				if (offlineOutput.Length > 0)
					offlineOutput.Append("\r\n");
				
				offlineOutput.Append("").Append(Utilities.ReplaceString(url, "", ""));
			}
			
			if (offlineOutput.Length > 0)
				offlineOutput.Append("\r\n");
			
			// The stored index is lineNum plus 3, counting the lines this entry adds beyond the
			// last block's end. Example: a last block ending at 20 gives 23, which becomes
			// CurrentLineIndex.
			offlineOutput.Append("").Append(lineNum + 3);
			
			offlineOutput.Append(options_Renamed_Field.LineSeparator);
			
			try
			{
				// The marker buffer is written before the data buffer. CurrentLineIndex advances
				// only when both writes return without an exception.
				Utilities.WriteToFile(offlineOutput.ToString(), options_Renamed_Field.HttpTestFile, true);
				Utilities.WriteToFile(offlineOutput2.ToString(), options_Renamed_Field.HttpTestFile, true);
				
				options_Renamed_Field.CurrentLineIndex = lineNum + 3;
			}
			catch (MIRORELException e)
			{
			}
		}
		
		/// <summary>
		/// Appends the extra LineSeparator that ends each block; the options are used only for that
		/// separator.
		/// </summary>
		private static void  outputVal(OfflineTestFileOptions options, ByteBuffer offlineOutput2)
		{
			offlineOutput2.Append(options.LineSeparator);
		}
	}
}

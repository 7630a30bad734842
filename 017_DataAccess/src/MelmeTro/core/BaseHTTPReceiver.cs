/*
 * Collects the data an HTTP request delivers through its transfer callback into a shared buffer,
 * then returns it as a string or as bytes. ExecuteSetMethod registers the subclass's callback on
 * the request, runs the given method, unregisters the callback and then reads the buffer. Post and
 * Get only pass fixed method constants. During the request, FireTransfer appends data for
 * direction 1 and stops appending once an append throws. The execute path never clears the buffer,
 * so data from earlier requests stays until Reset is called.
 */
using System;
using System.Text;
using nsoftware.IPWorksSSL;


namespace MelmeTro.core
{
    public abstract class BaseHTTPReceiver
    {
        /// <summary>
        /// Grows across every FireTransfer call until Reset, and all the GetResponse variants read
        /// from it.
        /// </summary>
        protected internal MIRORELByteBuffer _buffer = new MIRORELByteBuffer();
        /// <summary>
        /// Holds the first append failure. While it is set, FireTransfer ignores incoming data, and
        /// nothing in this class clears it or throws it.
        /// </summary>
        protected internal MIRORELException _pendingException;

        public BaseHTTPReceiver()
        {
        }

        public string ExecuteSetMethod(EHttpRequest req, string method)
        {
            return ExecuteSetMethod(req, method, null);
        }


        public string ExecuteSetMethod(EHttpRequest req, string method, string charset)
        {
            // Registration has to come before the request runs, because transfer events arrive
            // during req.ExecuteSetMethod. Unregistering afterwards stops later use of the request
            // from feeding this buffer.
            RegisterCallback(req);
            req.ExecuteSetMethod(method);
            UnregisterCallback(req);
            // A null or empty charset makes GetResponse decode the buffer as UTF-8.
            return GetResponse(charset);
        }

        public byte[] ExecuteSetMethodB(EHttpRequest req, String method) 
        {
            RegisterCallback(req);
            req.ExecuteSetMethod(method);
            UnregisterCallback(req);
            return GetResponseBytes();
        }

        public string Post(EHttpRequest req) 
        {
            return ExecuteSetMethod(req, EHttpRequest.hmPOST);
        }

        public string Post(EHttpRequest req, string charset) 
        {
            return ExecuteSetMethod(req, EHttpRequest.hmPOST, charset);
        }


        public string Get(EHttpRequest req) 
        {
            return ExecuteSetMethod(req, EHttpRequest.hmGET);
        }

        public string Get(EHttpRequest req, string charset) 
        {
            return ExecuteSetMethod(req, EHttpRequest.hmGET, charset);
        }
                
        public void Reset()
        {
            _buffer.Reset();
        }



        public string GetResponse()
        {
            return GetResponse(null);
        }

        public string GetResponse(string charset)
        {
        
            String str;
        
            //if charset is empty the response is read as UTF-8
            if (Utilities.IsNullOrEmpty(charset)) 
            {
                str = _buffer.GetUTF8String();
            }
            else
            {
                // The encoding is set on the buffer first so that GetString decodes with the
                // caller's charset.
                _buffer.SetEncoding(charset);
                str = _buffer.GetString();            
            }
    
            return str;
       }

        public byte[] GetResponseBytes()
        {
            byte[] bytes = _buffer.GetBytes();
            return bytes;

        }

        /// <summary>
        /// Subclasses hook this receiver into the request's events so that FireTransfer gets
        /// called.
        /// </summary>
        protected internal abstract void RegisterCallback(EHttpRequest req);

        protected internal abstract void UnregisterCallback(EHttpRequest req);


        public void FireSetCookie(string sCookieName, string sCookieValue, string sCookiePath, string sCookieDomain, string sCookieExpiration, bool bHttpOnly)
        {
        }

        public void FireSSLStatus(string sMessage)
        {
        }

        public void FireSSLServerAuthentication(byte[] bCertEncoded, string sCertSubject, string sCertIssuer, string sStatus, bool[] bAccept)
        {
        }

        public void FireRedirect(string sURL, bool[] bCancel)
        {
        }

        public void FireStatus(string sHTTPVersion, int iStatusCode, string sDescription)
        {
        }

        public void FireHeader(string sField, string sValue)
        {
        }

        public void FireError(int iErrorCode, string sErrorDescription)
        {
        }

        public void FireConnected(int iStatusCode, string sDescription)
        {
        }

        public void FireDisconnected(int iStatusCode, string sDescription)
        {
        }

        public void FireConnectionStatus(string sConnectionEvent, int iStatusCode, string sDescription)
        {
        }

        public virtual void FireTransfer(int direction, byte[] text, int offset, int length)
        {
            // Only direction 1 is stored, and all other transfer data is dropped.
            if (direction == 1 && _pendingException == null)
            {
                try
                {
                    _buffer.Append(text, offset, length);                    
                }
                catch (MIRORELException e)
                {
                    // Later transfers are skipped, so the buffer keeps only the chunks appended
                    // before this failure.
                    _pendingException = e;
                }
        
            }       
        }

        public void FireLog(int LogLevel, string sMessage, string sLogType)
        {
        }

        public void FireStartTransfer(int Direction)
        {
        }

        public void FireEndTransfer(int Direction)
        {
        }
    }
}

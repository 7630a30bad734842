/*
 * Checks an incoming message against four optional filter strings and keeps a text log of debug
 * lines. OnCertificateReceived first stores the message's body, content type, SOAP action and
 * method name. It then reports a pass by setting the first element of a shared bool array.
 * OnDebugMessage appends to a buffer that GetBuilderText reads and ResetBuilder replaces with an
 * empty one.
 */
using System;

namespace App.Messaging
{
    internal sealed class MessageFilter : IClientEvents
    {
        private byte[] body;
        
        public void ResetBuilder()
        {
            this.builder = new TextBuffer2();
        }

        public string GetFilterSoapAction()
        {
            return this.filterSoapAction;
        }

        public void SetFilterSoapAction(string value)
        {
            this.filterSoapAction = value;
        }

        public string GetFilterMethodName()
        {
            return this.filterMethodName;
        }

        public void SetFilterMethodName(string value)
        {
            this.filterMethodName = value;
        }

        public string GetFilterContentType()
        {
            return this.filterContentType;
        }

        public void SetFilterContentType(string value)
        {
            this.filterContentType = value;
        }
        
        public string GetFilterBodyElement()
        {
            return this.filterBodyElement;
        }

        public void SetFilterBodyElement(string value)
        {
            this.filterBodyElement = value;
        }

        public byte[] GetBody()
        {
            return this.body;
        }

        public string GetSoapAction()
        {
            return this.soapAction;
        }

        public string GetMethodName()
        {
            return this.methodName;
        }
        
        public string GetContentType()
        {
            return this.contentType;
        }

        public string GetCharset()
        {
            return this.charset;
        }

        public string GetBuilderText()
        {
            return this.builder.ToString();
        }

        /// <summary>
        /// The values are stored before any check, so the getters reflect the latest call even when
        /// matched is left alone. matched must be non-null with at least one element, and this
        /// method only ever sets it to true.
        /// </summary>
        public void OnCertificateReceived(byte[] body, string contentType, string soapAction, string methodName, bool[] matched)
        {
            this.body = body;
            this.contentType = contentType;
            this.soapAction = soapAction;
            this.methodName = methodName;

            // An earlier handler's match is kept as it is.
            if (matched[0] == true)
            {
                return;
            }
            
            // With every filter empty the message is not marked, so an unconfigured filter passes
            // nothing.
            if (this.filterSoapAction.Length == 0 && this.filterMethodName.Length == 0 && this.filterContentType.Length == 0 && this.filterBodyElement.Length == 0) // no filters
            {
                return;
            }
            
            // Each non-empty filter must equal the incoming value exactly and case-sensitively.
            // For example, a filter of "text/xml" rejects "text/xml; charset=utf-8".
            if (this.filterContentType.Length != 0 && this.filterContentType.Equals(contentType) == false)
            {
                return;
            }
            
            if (this.filterSoapAction.Length != 0 && this.filterSoapAction.Equals(soapAction) == false)
            {
                return;
            }

            if (this.filterMethodName.Length != 0 && this.filterMethodName.Equals(methodName) == false)
            {
                return;
            }

            // This filter is compared with the MD5 thumbprint that CertificateHolder derives from
            // the body. A CodedException here is caught, and control goes on to mark the match.
            if (this.filterBodyElement.Length != 0)
            {
                try
                {
                    CertificateHolder certificate = new CertificateHolder(body);

                    if (this.filterBodyElement.Equals(certificate.GetThumbprintMD5()) == false)
                    {
                        return;
                    }
                }
                catch (CodedException) {}
            }

            matched[0] = true;
        }

        public void OnDebugMessage(string line)
        {
            this.builder.Append(line + "\r\n");
        }
        
        private TextBuffer2 builder = new TextBuffer2(); // Data

        /// <summary>
        /// The filters start as empty strings because the Length checks above would throw on null.
        /// </summary>
        private string filterSoapAction = "";
        private string filterMethodName = "";
        private string filterContentType = "";
        private string filterBodyElement = "";
        private string soapAction = "";
        private string methodName = "";
        private string contentType = "";
        private string charset = "";
    }
}

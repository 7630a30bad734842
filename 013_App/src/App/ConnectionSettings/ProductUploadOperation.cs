/*
 * Uploads a product file in two requests. It first posts the shop id and password as form data to
 * the endpoint named "productuploadoperations" and expects a reply that passes a check for "http".
 * The first line of that reply is the upload URL and the second line is a key. It then reads the
 * file at "FilePath", builds a multipart/form-data body with src, key, dest and the file, and
 * posts it to that URL. The reply, read with "EUC-JP", is written as the "Response" field of a
 * single output entry.
 */
namespace App.ConnectionSettings  {
    using System;
    using System.IO;
    using System.Text;
    
    internal class ProductUploadOperation : IRequestHandler {
        
        private IRequestMessage request;
        
        private IRecord settings;
        
        /// <summary>
        /// Always returns null.
        /// </summary>
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
        
        public void Process(IRequestMessage a) {
            this.request = a;
            this.settings = a.UD();
            StringHelper.Ha(a.UG(), this.settings, false);
            ApiConfiguration.Initialize();
            string url = ("https://www.makeshop.jp/api/" + ApiConfiguration.operationEndpoints.j("productuploadoperations"));
            string password = this.settings.UJ("password");
            string destinationValue = this.settings.UJ("destinationValue");
            // A missing password fails with a 500 error before any request is made.
            if (StringHelper.bw(password)) {
                throw ErrorFactory.BuildError("500", "{0} connection property is required.", new string[] {
                            StringHelper.bI("password")});
            }
            if ((password.Length > 12)) {
                password = TextMatcher.l(password, 0, 12);
            }
            this.settings.De("contenttype", "application/x-www-form-urlencoded");
            this.settings.De("url", url);
            this.settings.De("accepttype", "text/plain");
            HttpRequestBuilder httpsConnection = new HttpRequestBuilder(this.settings);
            HttpClientSession httpOutputgWriter = new HttpClientSession(httpsConnection);
            ResponseParsingExecutor accessibleRequest = new ResponseParsingExecutor(this.request, new ResponseTextWriter(a));
            accessibleRequest.Client = httpOutputgWriter;
            accessibleRequest.RequestBuilder = httpsConnection;
            // Both values are URL-escaped, and a null shopid is sent as an empty id.
            httpOutputgWriter.F(("id=" + (Uri.EscapeDataString(this.settings.UJ("shopid") ?? "") + ("&pw=" + Uri.EscapeDataString(password)))));
            string text = accessibleRequest.ExecuteUtf8("post");
            if ((StringHelper.Y(text, "http", true) == false)) {
                throw ErrorMessages.CreateError("", ("Could not authenticate: " + text));
            }
            // Each kept line has a trailing '\r' trimmed, so a reply with "\r\n" line endings
            // gives the same URL and key.
            string[] text2 = StringHelper.ts(text, "\n");
            if ((text2.Length == 1)) {
                text2 = StringHelper.ts(text, "\r\n");
            }
            url = text2[0].TrimEnd('\r');
            string key = text2[1].TrimEnd('\r');
            Has has = new Has();
            // The boundary is "----" followed by the StringHelper.f() result. It is repeated in
            // the Content-Type header and in every part delimiter, and it must not occur in the
            // file bytes.
            string boundary = ("----" + StringHelper.f());
            string contenttype = ("multipart/form-data; boundary=" + boundary);
            string filePath = this.settings.UJ("FilePath");
            Hfg tempFile = new Hfg(filePath);
            string fileName = tempFile.S();
            // The buffer is sized from tempFile.c(), cast to int, before the read fills it.
            byte[] contents = new byte[((int)(tempFile.c()))];
            string contentType;
            // The content type is chosen from the file name before the file is read, so other
            // types fail without a read. For example, "items.zip" is sent as application/zip.
            if ((StringHelper.f(fileName, "csv", true) == true)) {
                contentType = "text/csv";
            }
            else if ((StringHelper.f(fileName, "zip", true) == true)) {
                contentType = "application/zip";
            }
            else if ((StringHelper.f(fileName, "rar", true) == true)) {
                contentType = "application/x-rar";
            }
            else {
                throw ErrorMessages.CreateError("500", "Unsupported file type.");
            }
            try {
                Hab fileStream = new Hab(tempFile);
                fileStream.UG(contents);
            }
            catch (System.IO.FileNotFoundException) {
                throw ErrorMessages.CreateError("500", "The specified file was not found.");
            }
            catch (System.IO.IOException) {
                throw ErrorMessages.CreateError("500", "Could not read the specified file.");
            }
            MessageBuilder sbHeaderData = new MessageBuilder();
            // Each part opens with CRLF, "--", the boundary and CRLF. Its headers end with a blank
            // line before the value.
            sbHeaderData.NC(("\r\n--" + (boundary + "\r\n")));
            sbHeaderData.NC("Content-Disposition: form-data; ");
            sbHeaderData.NC("name=\"src\"\r\n\r\n");
            sbHeaderData.NC("1");
            sbHeaderData.NC(("\r\n--" + (boundary + "\r\n")));
            sbHeaderData.NC("Content-Disposition: form-data; ");
            sbHeaderData.NC("name=\"key\"\r\n\r\n");
            sbHeaderData.NC(key);
            sbHeaderData.NC(("\r\n--" + (boundary + "\r\n")));
            sbHeaderData.NC("Content-Disposition: form-data; ");
            sbHeaderData.NC("name=\"dest\"\r\n\r\n");
            sbHeaderData.NC(destinationValue);
            sbHeaderData.NC(("\r\n--" + (boundary + "\r\n")));
            sbHeaderData.NC("Content-Disposition: form-data; ");
            sbHeaderData.NC(("name=\"upload_file\"; filename=\"" + (fileName + "\"\r\n")));
            sbHeaderData.NC(("Content-Type: " + (contentType + "\r\n\r\n")));
            string header = sbHeaderData.ToString();
            // The closing delimiter adds "--" after the boundary to end the body.
            string footer = ("\r\n--" + (boundary + "--\r\n\r\n"));
            // The header and footer are encoded as UTF-8, and the file bytes are appended
            // unchanged between them.
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            byte[] footerBytes = Encoding.UTF8.GetBytes(footer);
            has.Rx(headerBytes, 0, headerBytes.Length);
            has.Rx(contents, 0, contents.Length);
            has.Rx(footerBytes, 0, footerBytes.Length);
            byte[] content = has.d();
            // The multipart content type and the upload URL are applied to the same builder used
            // for the first request before the second post.
            httpsConnection.mB(contenttype);
            httpsConnection.iQ(0);
            httpsConnection.ic(url);
            httpOutputgWriter.B(content);
            // The reply is read with "EUC-JP" and returned as one entry with a single Response
            // field.
            text = accessibleRequest.ExecuteRequest("post", "EUC-JP");
            a.eQ("Response", text);
            a.Ub();
        }
    }
}

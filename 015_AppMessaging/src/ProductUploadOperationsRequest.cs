using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	//Handle the Product Upload Operations stored proc call
	internal class ProductUploadOperationsRequest : CachedQuery
	{
		private RequestContext3 context;
		private DataRow2 item;

		public string GetDescription()
		{
			return null;
		}

		/// <summary>
		/// Two-step upload. A form post with the shop id and password returns an upload url and a
		/// key, and the file is then posted to that url as multipart form data.
		/// </summary>
		public void Execute(RequestContext3 context)
		{
			this.context = context;
			item = context.CreateItem();
			StringUtil.CopyAttributes(context.GetInputItem(), item, false);
			TableRegistry.Initialize();
			string url = TableRegistry.GetBaseUrl((ConnectionBase)context.GetContextAttribute("connection")) + TableRegistry.Endpoints.Get("productuploadoperations");
			string password = item.GetValue("password");
			string destinationValue = item.GetValue("destinationValue");
			if (StringUtil.IsNullOrEmpty(password))
			{
				throw ErrorMessages4.CreateWithArgs("500", "{0} connection property is required.", new object[] { StringUtil.FormatPropertyName("password") });
			}
			// Only the first 12 characters of the password are sent; for example, a 15-character
			// password loses its last 3.
			if (password.Length > 12)
			{
				password = password.Substring(0, 12);
			}
			item.SetAttributeValue("contenttype", "application/x-www-form-urlencoded");
			item.SetAttributeValue("url", url);
			item.SetAttributeValue("accepttype", "text/plain");
			HttpRequestConfig options = new HttpRequestConfig(item);
			HttpRequestRunner sender = new HttpRequestRunner(options);
			ApiResponseRequest executor = new ApiResponseRequest(context, new ResponseBodyWriter(context));
			executor.requestSender = sender;
			executor.requestOptions = options;
			sender.SetRequestBody("id=" + Uri.EscapeDataString(item.GetValue("shopid") ?? "") + "&pw=" + Uri.EscapeDataString(password));
			string text = executor.ExecuteAsString("post");
			// A successful login response must contain "http"; anything else is treated as an
			// authentication failure and its text is put into the error.
			if (!StringUtil.Contains(text, "http", true))
			{
				throw ErrorMessages4.Create("", "Could not authenticate: " + text);
			}
			// The response is split on LF, then on CRLF if that gave one part. Line one is the
			// upload url and line two the key, so a one-line reply has no index 1.
			string[] lines = StringUtil.Split(text, "\n");
			if (lines.Length == 1)
			{
				lines = StringUtil.Split(text, "\r\n");
			}
			url = lines[0].TrimEnd('\r');
			string key = lines[1].TrimEnd('\r');
			// The boundary must not occur in the file bytes; a generated value makes a clash
			// unlikely.
			string boundary = "----" + Guid.NewGuid().ToString("N");
			string multipartType = "multipart/form-data; boundary=" + boundary;
			string filePath = item.GetValue("FilePath");
			string fileName = Path.GetFileName(filePath);
			string contentType;
			// Only csv, zip and rar names are accepted, matched case-insensitively; any other file
			// is rejected before it is read.
			if (StringUtil.EndsWith(fileName, "csv", true))
			{
				contentType = "text/csv";
			}
			else if (StringUtil.EndsWith(fileName, "zip", true))
			{
				contentType = "application/zip";
			}
			else if (StringUtil.EndsWith(fileName, "rar", true))
			{
				contentType = "application/x-rar";
			}
			else
			{
				throw ErrorMessages4.Create("500", "Unsupported file type.");
			}
			byte[] contents;
			try
			{
				contents = File.ReadAllBytes(filePath);
			}
			catch (FileNotFoundException)
			{
				throw ErrorMessages4.Create("500", "The specified file was not found.");
			}
			catch (IOException)
			{
				throw ErrorMessages4.Create("500", "Could not read the specified file.");
			}
			// The parts src=1, key, dest and upload_file are written in this order, each opened by
			// CRLF and "--boundary".
			TextBuilder header = new TextBuilder();
			header.Append("\r\n--" + boundary + "\r\n");
			header.Append("Content-Disposition: form-data; ");
			header.Append("name=\"src\"\r\n\r\n");
			header.Append("1");
			header.Append("\r\n--" + boundary + "\r\n");
			header.Append("Content-Disposition: form-data; ");
			header.Append("name=\"key\"\r\n\r\n");
			header.Append(key);
			header.Append("\r\n--" + boundary + "\r\n");
			header.Append("Content-Disposition: form-data; ");
			header.Append("name=\"dest\"\r\n\r\n");
			header.Append(destinationValue);
			header.Append("\r\n--" + boundary + "\r\n");
			header.Append("Content-Disposition: form-data; ");
			header.Append("name=\"upload_file\"; filename=\"" + fileName + "\"\r\n");
			header.Append("Content-Type: " + contentType + "\r\n\r\n");
			// The closing delimiter adds "--" after the boundary.
			string footer = "\r\n--" + boundary + "--\r\n\r\n";
			ByteBuffer body = new ByteBuffer();
			body.Append(Encoding.UTF8.GetBytes(header.ToString()));
			body.Append(contents);
			body.Append(Encoding.UTF8.GetBytes(footer));
			// The second request reuses the same settings, switching to the multipart type and the
			// returned url.
			options.SetContentType(multipartType);
			options.SetBufferLimit(0);
			options.SetUrl(url);
			sender.SetBodyBytes(body.ToArray());
			// The upload response is decoded as EUC-JP and passed back as raw text in the Response
			// column.
			text = executor.ExecuteAsText("post", "EUC-JP");
			context.SetField("Response", text);
			context.PushResults();
		}
	}
}

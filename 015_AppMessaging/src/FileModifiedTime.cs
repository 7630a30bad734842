/*
 * FILEMODIFIEDTIME takes one path or file URI and turns it into a path with
 * StringUtil.FromFileUri. CommandDetector must then report an existing file, whose last-modified
 * time, read as Unix milliseconds, is returned as a local DateValue. Each failure raises
 * InvalidUri quoting the path.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class FileModifiedTime : SqlFunctionBase
	{
		public FileModifiedTime() : base("FILEMODIFIEDTIME", 6, 1, 1)
		{}

		public override object Evaluate(object[] arguments)
		{
			CheckArgumentCount(arguments);

			string url = Converter.ToStringValue(arguments[0], null);

			if (StringUtil.IsNullOrEmpty(url))
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.InvalidUri, new object[] { "" });
			}

			url = StringUtil.FromFileUri(url);
			CommandDetector uri = null;
			try
			{
				uri = new CommandDetector(url);
			}
			catch (Exception e)
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.InvalidUri, new object[] { url });
			}

			// Empty input, a failing constructor and a missing or non-file path each end in
			// InvalidUri.
			if (uri == null || !uri.Exists() || !uri.IsFile())
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.InvalidUri, new object[] { url });
			}

			return DateValue.FromUnixMilliseconds(uri.GetLastModified(), false).ToLocal();
		}
	}
}

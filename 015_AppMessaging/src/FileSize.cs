/*
 * FILESIZE runs the same checks as FILEMODIFIEDTIME: the argument becomes text, FromFileUri
 * rewrites it, and CommandDetector must report an existing file. It returns CommandDetector.Length
 * for that file. Empty input, a failing constructor, and a missing or non-file path each raise
 * InvalidUri.
 */
using System;
using EvdeFen;

namespace App.Messaging
{
	internal class FileSize : SqlFunctionBase
	{
		public FileSize() : base("FILESIZE", 12, 1, 1)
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
				// Any constructor failure becomes InvalidUri quoting the url as rewritten by
				// StringUtil.FromFileUri.
				throw ErrorMessages.CreateException("Function", ErrorMessages.InvalidUri, new object[] { url });
			}

			if (!uri.Exists() || !uri.IsFile())
			{
				throw ErrorMessages.CreateException("Function", ErrorMessages.InvalidUri, new object[] { url });
			}

			return uri.Length;
		}
	}
}

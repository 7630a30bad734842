using System;

namespace App.Messaging
{
	/// <summary>Makes the URL of the blob named by the attribute value in the Azure storage account and container (the root container by default).</summary>
	internal class AzureLinkFormatter : FormatterBase, ElementFormatterBase
	{
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(account[, container])]' desc='Makes the URL of the blob named by the attribute value in the Azure storage account and container (the root container by default).'><ns prefix=HTML name=http://schemas.example/formatters/html /><output desc='The URL.'/></mirorel:info>";
		}

		public override string Format(string value, string[] args)
		{
			FormatterArgs.Require(this, args, 1);
			string container = FormatterArgs.Get(args, 1, "$root");
			return "https://" + args[0] + ".blob.core.windows.net/" + container + "/" + Uri.EscapeDataString(value).Replace("%2F", "/");
		}
	}
}

using System;

namespace App.Messaging
{
	/** Flattens the nodes an XPath selects in an XML value into a separated list */
	internal class XmlFlattener : FormatterBase, ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | " + StringUtil.GetFormatterName(this) + "(xpath[, separator])]' desc='Returns the inner text of every node the XPath selects in the XML attribute value, joined by the separator.'><ns prefix=String         name=http://schemas.example/formatters/string /><input name='xpath' desc='The XPath used to select the nodes.' required='true' /><input name='separator' desc='The token between the items.' default=',' /><output desc='The flattened list.'/></mirorel:info>";
		}

        /**
        * Execution of the formatter.
        */
        public override String Format(String value, String[] args)
		{
			if (args.Length < 1)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "You must set the xpath parameter.");
			}
			string separator = args.Length > 1 && !String.IsNullOrEmpty(args[1]) ? args[1] : ",";
			ItemList<string> values = new ItemList<string>();
			try
			{
				System.Xml.XmlDocument document = new System.Xml.XmlDocument();
				// No external DTDs or entities are fetched while loading.
				document.XmlResolver = null;
				document.LoadXml(value);
				foreach (System.Xml.XmlNode node in document.DocumentElement.SelectNodes(args[0]))
				{
					values.Add(node.InnerText);
				}
			}
			catch (Exception error)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), StringUtil.GetErrorMessage(error) + "  For xpath = " + args[0] + ".");
			}
			return String.Join(separator, values.ToArray());
		}
    }
}

/*
 * Implements XML_EXTRACT. It parses the first argument as XML and selects nodes with the XPath in
 * the second argument. Their inner texts are joined with the optional third argument as separator,
 * or a comma by default. Null XML gives null, and an empty XPath skips parsing, so only the join
 * of an empty list is returned.
 */
using System;

namespace App.Messaging
{
    internal class XmlExtractFunction2 : SqlFunctionBase
    {
        public XmlExtractFunction2() : base("XML_EXTRACT", 16, 2, 3)
        {
        }

        public override object Evaluate(object[] args)
        {
            CheckArgumentCount(args);
            if (IsNullValue(args[0]))
            {
                return null;
            }
            string xml = SqlFunctionBase.Converter.ToStringValue(args[0], null);
            string xPath = SqlFunctionBase.Converter.ToStringValue(args[1], null);
            string delimiter = "";
            // With fewer arguments the delimiter stays empty, and an empty delimiter keeps the
            // comma separator.
            if (args.Length >= GetMaxArgs())
            {
                delimiter = SqlFunctionBase.Converter.ToStringValue(args[2], null);
            }
            ObjectList3 values = new ObjectList3();
            string separator = ",";
            if (!StringUtil.IsEmpty(xPath))
            {
                if (!StringUtil.IsEmpty(delimiter))
                {
                    separator = delimiter;
                }
                try
                {
                    System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                    // A null XmlResolver stops LoadXml from fetching external resources such as
                    // DTDs.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(xml);
                    // The XPath is evaluated from the root element, so relative paths start there.
                    // Text with no root element already fails in LoadXml.
                    System.Xml.XmlNodeList xmlNodeList = xmlDocument.DocumentElement.SelectNodes(xPath);
                    foreach (System.Xml.XmlNode xmlNode in xmlNodeList)
                    {
                        values.Add(xmlNode.InnerText);
                    }
                }
                catch (Exception ex)
                {
                    // Parse and XPath errors are rethrown with the XPath text added to the
                    // message.
                    throw ErrorMessages.CreateException("Function", ErrorMessages.Format("{0}  For xpath = {1}.", StringUtil.GetMessage(ex), xPath));
                }
            }
            return StringUtil.Join(new ObjectList3
            {
                values
            }, separator, false);
        }
    }
}

/*
 * Flattens the nodes selected from an XML string into a separated list, handing the work to a
 * shared XmlFlattener.
 */
using System;

namespace App.Messaging
{
    internal class XmlExtractFunction : SqlFunction, ElementFormatterBase
    {
        public string Describe()
        {
            return "<mirorel:info title='XML_EXTRACT(xml, xpath [, separator])' desc='Extracts an XML document using the specified XPath to flatten the XML. A comma is used to separate the outputs by default, but this can be changed by specifying the third parameter.'><ns prefix=SqlString         name=http://www.vendor.example/formatters/string /><input name='xml' desc='The XML document to extract.' required='true'/><input name='xpath' desc='The XPath used to select the nodes. The nodes selected will be returned in a token-separated list.' required='true'/><input name='separator' desc='The optional token used to separate the items in the flattened response. If this is not specified, the separator will be a comma.' default=','/><output desc='The result of adding the specified parameter value to the attribute value.' xsi:type='string'/></mirorel:info>";
        }

        public override string Evaluate(string[] args)
        {
            // At least the XML and an XPath are required; the error carries the name FLATTENXML.
            if (args.Length < 2)
            {
                throw ErrorMessages2.CreateException("FLATTENXML", "You must set at least two parameters.", Array.Empty<object>());
            }
            // Every argument after the first is copied in order, so the flattener receives the
            // XPath first and the separator, when given, second. The XML itself goes in as the
            // value. No upper limit is enforced here, so any extra arguments are passed along too.
            string[] options = new string[args.Length - 1];
            for (int i = 1; i < args.Length; i++)
            {
                options[i - 1] = args[i];
            }
            return xmlFlattener.Format(args[0], options);
        }

        /// <summary>
        /// One static flattener serves all calls.
        /// </summary>
        private static XmlFlattener xmlFlattener = new XmlFlattener();
    }
}

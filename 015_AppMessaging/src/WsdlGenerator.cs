using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Describes an operation as a WSDL 1.1 document (SOAP, document/literal): the request element
	/// holds the operation's inputs, the response element holds one Item per result, laid out as
	/// SoapResponseWriter writes it.
	/// </summary>
	internal sealed class WsdlGenerator
	{
		private const string TargetNamespace = "http://www.feedhost.example/ns?MirorelOps/v2/anonymous/";

		/// <summary>
		/// The operation name the SOAP request and response elements carry.
		/// </summary>
		public static string GetOperationName()
		{
			return MirorelHelpers.OperationMarker;
		}

		/// <summary>
		/// The WSDL of the operation; the service address is the operation's URL.
		/// </summary>
		public string Generate(OperationInfo operation, DataRecord input)
		{
			string name = GetOperationName();
			StringBuilder xml = new StringBuilder();
			xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			xml.Append("<wsdl:definitions xmlns:wsdl='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/' xmlns:xs='http://www.w3.org/2001/XMLSchema'");
			xml.Append(" xmlns:tns='").Append(TargetNamespace).Append("' targetNamespace='").Append(TargetNamespace).Append("'>");
			xml.Append("<wsdl:types><xs:schema elementFormDefault='qualified' targetNamespace='").Append(TargetNamespace).Append("'>");
			xml.Append("<xs:element name='").Append(name).Append("'><xs:complexType><xs:sequence>");
			if (operation.Inputs != null)
			{
				for (int i = 0; i < operation.Inputs.Size(); i++)
				{
					QueryOptions field = (QueryOptions)operation.Inputs.Get(i);
					AppendElement(xml, field.Alias, field.Schema, field.IsDistinct ? "1" : "0", "1");
				}
			}
			xml.Append("</xs:sequence></xs:complexType></xs:element>");
			xml.Append("<xs:element name='").Append(name).Append("Response'><xs:complexType><xs:sequence>");
			xml.Append("<xs:element name='Item' minOccurs='0' maxOccurs='unbounded'><xs:complexType><xs:sequence>");
			if (operation.Outputs == null || (operation.Outputs.Size() == 1 && ((QueryOptions)operation.Outputs.Get(0)).Alias.Equals("*")))
			{
				xml.Append("<xs:element name='Attr' minOccurs='0' maxOccurs='unbounded'><xs:complexType><xs:sequence>");
				xml.Append("<xs:element name='Name' type='xs:string'/><xs:element name='Value' type='xs:string' minOccurs='0' maxOccurs='unbounded'/>");
				xml.Append("</xs:sequence></xs:complexType></xs:element>");
			}
			else
			{
				for (int i = 0; i < operation.Outputs.Size(); i++)
				{
					QueryOptions column = (QueryOptions)operation.Outputs.Get(i);
					string columnName = MirorelHelpers.IsEmpty(column.Hint) ? column.Alias : column.Hint;
					if (columnName.EndsWith("#"))
					{
						columnName = columnName.Substring(0, columnName.Length - 1);
					}
					AppendElement(xml, columnName, column.Schema, "0", "unbounded");
				}
			}
			xml.Append("</xs:sequence></xs:complexType></xs:element>");
			xml.Append("</xs:sequence></xs:complexType></xs:element>");
			xml.Append("</xs:schema></wsdl:types>");
			xml.Append("<wsdl:message name='").Append(name).Append("Request'><wsdl:part name='parameters' element='tns:").Append(name).Append("'/></wsdl:message>");
			xml.Append("<wsdl:message name='").Append(name).Append("Response'><wsdl:part name='parameters' element='tns:").Append(name).Append("Response'/></wsdl:message>");
			xml.Append("<wsdl:portType name='").Append(name).Append("PortType'><wsdl:operation name='").Append(name).Append("'>");
			xml.Append("<wsdl:input message='tns:").Append(name).Append("Request'/><wsdl:output message='tns:").Append(name).Append("Response'/>");
			xml.Append("</wsdl:operation></wsdl:portType>");
			xml.Append("<wsdl:binding name='").Append(name).Append("Binding' type='tns:").Append(name).Append("PortType'>");
			xml.Append("<soap:binding style='document' transport='http://schemas.xmlsoap.org/soap/http'/>");
			xml.Append("<wsdl:operation name='").Append(name).Append("'><soap:operation soapAction='").Append(TargetNamespace).Append(name).Append("'/>");
			xml.Append("<wsdl:input><soap:body use='literal'/></wsdl:input><wsdl:output><soap:body use='literal'/></wsdl:output>");
			xml.Append("</wsdl:operation></wsdl:binding>");
			xml.Append("<wsdl:service name='").Append(name).Append("Service'><wsdl:port name='").Append(name).Append("Port' binding='tns:").Append(name).Append("Binding'>");
			xml.Append("<soap:address location='").Append(MirorelHelpers.XmlEncode(operation.Url ?? "")).Append("'/>");
			xml.Append("</wsdl:port></wsdl:service></wsdl:definitions>");
			return xml.ToString();
		}

		/// <summary>
		/// An element of the given XML schema type (xs:string when none is given).
		/// </summary>
		private static void AppendElement(StringBuilder xml, string name, string type, string minOccurs, string maxOccurs)
		{
			if (MirorelHelpers.IsEmpty(type))
			{
				type = "xs:string";
			}
			else if (type.IndexOf(':') < 0)
			{
				type = "xs:" + type;
			}
			xml.Append("<xs:element name='").Append(MirorelHelpers.XmlEncode(name)).Append("' type='").Append(type).Append("' minOccurs='").Append(minOccurs).Append("' maxOccurs='").Append(maxOccurs).Append("'/>");
		}
	}
}

/*
 * Stores XML type metadata: a schema-present byte and the database, owning schema and schema
 * collection names. All are set once in the constructor and are readonly.
 */
using System;
namespace TDS.Core {
	public class TDS_XML_INFO {
        public readonly byte SchemaPresent;
        public readonly string DBName;
        public readonly string OwningSchema;
        public readonly string XmlSchemaCollection;

        public TDS_XML_INFO(byte schemaPresent, String dbName, String owningSchema, String xmlSchemaCollection) {
            SchemaPresent = schemaPresent;
            DBName = dbName;
            OwningSchema = owningSchema;
            XmlSchemaCollection = xmlSchemaCollection;
        }
    }
}

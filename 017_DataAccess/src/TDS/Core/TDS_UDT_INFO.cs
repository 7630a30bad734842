/*
 * Stores metadata for a user-defined type: its maximum byte size, database, schema, type name and
 * assembly-qualified name. All of these are set once by the constructor and are readonly. The
 * nested JobHolder groups a job list with owner and state objects, all left unset by its
 * constructor.
 */
using System;
namespace TDS.Core {
	public class TDS_UDT_INFO {
        public readonly int MaxByteSize;
        public readonly string DBName;
        public readonly string SchemaName;
        public readonly string TypeName;
        public readonly string AssemblyQualifiedname;

        public TDS_UDT_INFO(int maxByteSize, String dbName, String schemaName, String typeName, String assemblyQualifiedName) {
            MaxByteSize = maxByteSize;
            DBName = dbName;
            SchemaName = schemaName;
            TypeName = typeName;
            AssemblyQualifiedname = assemblyQualifiedName;
        }

        internal sealed class JobHolder {
            internal MelmeTro.core.j2cs.JavaArrayList<MelmeTro.core.IJob> Jobs;
            internal object Owner;
            internal object State;

            internal JobHolder() {
            }
        }
    }
}

using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.core;
using MelmeTro.Formatters;
using TDS;
namespace DataAccess
{
	sealed partial class TlsSmpTransport
	{
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct MetadataHolder {
            internal EvdeFen.Sql.IDataMetadata Metadata;
        }
	}
}

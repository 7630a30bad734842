/*
 * Builds a 12-byte header payload from a transaction descriptor and an outstanding request count,
 * both written little-endian.
 */
namespace TDS.Core
{
    using Remote.Common;
    using MelmeTro.core;

    public class TDS_MARSHeader : TDS_Header
    {
        public TDS_MARSHeader(long transactionDescriptor, long outstandingRequestCount)
        {
            HeaderData = new byte[12];
            CoreWriter.Write8Bytes_LE(HeaderData, 0, transactionDescriptor);
            // The mask keeps the low 32 bits, so a count of 0x100000005 is written as 5.
            CoreWriter.Write4Bytes_LE(HeaderData, 8, (int) (4294967295L & outstandingRequestCount));
            HeaderType = 2;
            HeaderLength = 18L;
        }
    }
}

/*
 * Holds the byte offsets, sizes, record ids and signatures of the zip layout used when reading and
 * rewriting archives. Header field offsets are counted from the start of their header.
 */
namespace App.Messaging
{
	internal sealed class ZipConstants2
	{
		
		public const int LocalHeaderSize = 30;
		
		// Local Header Signature
		
		public const int LocalFileHeaderSignature = 67324752;
		
		public const int ExtraFieldHeaderSize = 4;
		
		public const int VersionMadeByOffset = 6;
		
		public const int CrcOffset = 14;
		
		public const int FileNameLengthOffset = 26;
		
	
		public const int LocalHeaderDataOffset = 30;

		
		public const int Zip64ExtraFieldId = 1;
		
		public const int AesExtraId = 39169;
		
		public const int EncryptionExtraId = 23;
		
		public const int DataDescriptorSignature = 134695760;
		
		public const int CentralDirectoryOffsetField = 16;

		
		public const int Zip64EndRecordSignature = 101075792;
		
		public const int Zip64EndLocatorSignature = 117853008;
		
		public const int Zip64LocatorSize = 20;
		
		// Central Header Signature
		
		public const int CentralDirectorySignature = 33639248;
		
		public const int CentralDirectoryHeaderSize = 46;
		
		public const int VersionNeededOffset = 6;
		
		public const int CompressionMethodOffset = 8;
		
		public const int DosTimeOffset = 10;
		
		public const int CentralFileNameLengthOffset = 28;
		
		public const int CentralExtraLengthOffset = 30;
		
		public const int CentralCommentLengthOffset = 32;
		
		public const int LocalHeaderOffsetField = 42;
		
		// End of Central Directory Signature
		
		public const int EndOfCentralDirSignature = 101010256;
		
		public const int EndOfCentralDirSize = 22;
		
		public const int EndRecordEntriesOffset = 10;
		
		public const int EndRecordCdOffset = 16;
		
		public const int EndRecordCommentLength = 20;
		
		/// <summary>
		/// 65557 is the 22-byte end record plus the largest 65535-byte archive comment, the
		/// furthest from the end of the file that the record can start.
		/// </summary>
		public const int MaxEocdSearchLength = 65557;
		
		/// <summary>
		/// The highest entry count written as is; the rewrite methods store 65535 instead for
		/// anything larger.
		/// </summary>
		public const int MaxEntryCount = 65534;

        /// <summary>
        /// Used to force Zip64 output during updates. 4,200,000,000 lies below the 32-bit limit of
        /// 4,294,967,295.
        /// </summary>
        public static long LargeFileThreshold = ((long)4200 * 1000 * 1000);

        /// <summary>
        /// One below the 32-bit maximum. Values above it get Zip64 fields, because 4294967295 in a
        /// 32-bit field marks that the real value lives in the Zip64 record.
        /// </summary>
        public static long MaxZip32Value = ((long)4294967294);
	}
}

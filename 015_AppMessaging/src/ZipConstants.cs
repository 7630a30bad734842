/*
 * Holds fixed sizes, field offsets and signature values of the ZIP format, used when parsing and
 * rewriting archives. Signatures are compared against 32-bit little-endian reads. ZipFile uses
 * many of the same values as literals rather than through these names.
 */
namespace App.Messaging
{
  internal sealed class ZipConstants
  {
    public const int LocalHeaderLength = 30;

    public const int LocalHeaderSignature = 67324752;

    public const int SignatureSize = 4;

    public const int LocalFlagsOffset = 6;

    public const int LocalCrcOffset = 14;

    public const int LocalFileNameLengthOffset = 26;

    public const int LocalHeaderFixedSize = 30;

    public const int Zip64ExtraId = 1;

    public const int AesExtraId = 39169;

    public const int StrongEncryptionExtraId = 23;

    public const int DataDescriptorSignature = 134695760;

    public const int CentralDirOffsetField = 16;

    public const int Zip64EndSignature = 101075792;

    public const int Zip64LocatorSignature = 117853008;

    public const int Zip64LocatorSize = 20;

    public const int CentralHeaderSignature = 33639248;

    public const int CentralHeaderSize = 46;

    public const int VersionNeededOffset = 6;

    public const int Int64Size = 8;

    public const int EntryCountOffset = 10;

    public const int CentralFileNameLengthOffset = 28;

    public const int CentralExtraLengthOffset = 30;

    public const int CentralCommentLengthOffset = 32;

    public const int CentralLocalOffsetPos = 42;

    public const int EndOfCentralDirSignature = 101010256;

    public const int EndOfCentralDirSize = 22;

    public const int DiskEntryCountOffset = 10;

    public const int EndDirSizeOffset = 16;

    public const int EndLocatorOffset = 20;

    /// <summary>
    /// 65557 is EndOfCentralDirSize (22) plus 65535, the longest comment a 16-bit length allows, so
    /// it bounds the backward search for the end record.
    /// </summary>
    public const int MaxCommentSearchLength = 65557;

    public const int MaxEntriesBeforeZip64 = 65534;

    public static long Zip64ForceThreshold = 4200000000L;

    /// <summary>
    /// Static and writable. The rewrite methods move only values strictly greater than this into a
    /// Zip64 record, so 4294967295 itself goes there.
    /// </summary>
    public static long Zip64Threshold = 4294967294L;
  }
}

namespace DataAccess;

/// <summary>
/// Thin static bridge to StringDecoder so callers convert text and bytes through one named
/// encoding.
/// </summary>
internal sealed class TextCodec2
{
    public static byte[] ToBytes(string s, string name)
    {
        byte[] result;
        result = StringDecoder.EncodeWithCharset(s, name);
        return result;
    }

    public static string ToText(byte[] bytes, string name)
    {
        string @string;
        @string = StringDecoder.DecodeWithCharset(bytes, name);
        return @string;
    }
}

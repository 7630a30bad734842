namespace App.Messaging
{
    /// <summary>
    /// The names 017's codec ArchiveReader2 calls StringUtil's UTF-8 conversions by.
    /// </summary>
    internal static partial class StringUtil
    {
        public static byte[] ႠႠ(string text)
        {
            return vE(text);
        }

        public static string ႠႣ(byte[] data)
        {
            return GetString(data);
        }
    }
}

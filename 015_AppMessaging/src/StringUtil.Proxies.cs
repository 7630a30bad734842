namespace App.Messaging
{
    /// <summary>
    /// The names 017's codec and XML writer (ArchiveReader2, XmlEventWriter) call StringUtil's
    /// UTF-8 conversions by.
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

        /// <summary>The name of the default encoding.</summary>
        public static string ႠႣ()
        {
            return Nz(null);
        }
    }
}

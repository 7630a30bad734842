/*
 * Groups string constants: type words (file, dir, all, unknown), open-mode letters, a plus sign,
 * two flag letters, an empty token and an encoding name. The class has no behaviour.
 */
namespace App.Messaging
{
    internal sealed class FileTokens
    {
        public const string FileType = "file";
        public const string DirType = "dir";
        public const string AllType = "all";
        public const string UnknownType = "unknown";
        public const string ReadMode = "r";
        public const string WriteMode = "w";
        public const string PlusSign = "+";
        public const string FlagF = "f";
        public const string FlagB = "b";
        public const string EmptyToken = "";
        public const string Utf8Name = "utf-8";
    }
}

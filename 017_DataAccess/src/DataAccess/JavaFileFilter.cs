using MelmeTro.core.j2cs;

namespace DataAccess {
    /// <summary>
    /// Accepts a directory entry that exists as a file and whose name matches the pattern.
    /// </summary>
    internal sealed class JavaFileFilter : IJavaFileValidator {
        private string pattern = ResponseParser.DecodeStringFromTable(1, 851956681, ' ');

        public JavaFileFilter() {
        }
        public JavaFileFilter(string pattern) {
            this.pattern = pattern;
        }

        public bool IsValidFile(JavaFile file, string fileAccess) {
            JavaFile fileWihAccess = new JavaFile(file.GetAbsolutePath(), fileAccess);
            if (!fileWihAccess.IsFile()) return false;

            return ConfigParser.MatchesIgnoreCase(fileAccess, pattern);
        }
    }
}

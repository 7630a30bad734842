using MelmeTro.core.j2cs;

namespace DataAccess {
    /// <summary>
    /// Accepts a directory entry that exists as a folder and whose name matches the pattern.
    /// </summary>
    internal sealed class SettingsFileFilter : IJavaFileValidator {
        private FeedSession.StringHolder pattern;

        public SettingsFileFilter() {
            pattern = new FeedSession.StringHolder();
            pattern.Text = ResponseParser.DecodeStringFromTable(7, 851956687, '\u0019');
        }
        public SettingsFileFilter(string pattern) {
            this.pattern = new FeedSession.StringHolder();
            this.pattern.Text = pattern;
        }

        public bool IsValidFile(JavaFile file, string name) {
            JavaFile child = new JavaFile(file.GetAbsolutePath(), name);
            if (!child.IsDirectory()) return false;

            return ConfigParser.MatchesIgnoreCase(name, pattern.Text);
        }
    }
}

/*
 * Expands a leading %APPDATA% or %PROGRAMFILES% alias in a path to a real folder, after turning
 * both slash kinds into the platform separator. The alias list is built once, on the first
 * non-empty call, under syncObj. Matching is done on the upper-cased path, so the alias is found
 * in any case, and the first alias whose name prefixes the path wins.
 */
using System;

namespace App.Messaging
{
    internal partial class PathResolver
    {
        public static string GetDocumentsFolder()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        }

        public static string ResolvePath(string path)
        {
            if (StringUtil.IsNullOrEmpty(path))
            {
                return path;
            }
            lock (syncObj)
            {
                if (o == null)
                {
                    o = new ItemList<PathAlias>();
                    // %APPDATA% maps to the user's Documents folder here, not to the roaming
                    // application data folder.
                    o.Add(new PathAlias("%APPDATA%", GetDocumentsFolder()));
                    o.Add(new PathAlias("%PROGRAMFILES%", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)));
                }
            }
            if (path.Contains("/") || path.Contains("\\"))
            {
                if (CommandDetector.PathSeparator.Equals("\\"))
                {
                    path = StringUtil.Replace(path, "/", "\\");
                }
                else if (CommandDetector.PathSeparator.Equals("/"))
                {
                    path = StringUtil.Replace(path, "\\", "/");
                }
            }
            string work = path.ToUpper();
            using (ItemEnumerator2<PathAlias> it = o.Iterate())
            {
                while (it.MoveNext())
                {
                    PathAlias alias = it.s;
                    if (work.StartsWith(alias.Key))
                    {
                        string rest = StringHelper.Substring(path, alias.Key.Length);
                        if (rest.Length > 0)
                        {
                            // An alias must be the whole path or be followed by a separator;
                            // "%APPDATA%x" comes back unchanged apart from separator conversion.
                            if (rest[0] != '/' && rest[0] != '\\')
                            {
                                return path;
                            }
                            rest = StringHelper.Substring(rest, 1);
                        }
                        string target = alias.Target;
                        if (StringUtil.IsNullOrEmpty(target))
                        {
                            return path;
                        }

                        // Example with separator "\": "%programfiles%/App" becomes
                        // "%programfiles%\App", matches, and yields the Program Files folder plus
                        // "\App"; a bare alias yields the folder with one trailing separator.
                        return TrimTrailingSeparator(target) + CommandDetector.PathSeparator + rest;
                    }
                }
            }

            return path;
        }

        private static string TrimTrailingSeparator(string value)
        {
            if (value.EndsWith("/") || value.EndsWith("\\"))
            {
                value = StringHelper.Substring(value, 0, value.Length - 1);
            }
            return value;
        }

        private static object syncObj = new object();
        private static ItemList<PathAlias> o;
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;

namespace App.Messaging
{
    //-------------------------------------------------
    internal sealed class MirorelHelpers
    {
        //-------------------------------------------------

        public const string OperationMarker = "MIRORELOperation";
        /// <summary>
        /// Passed by OpenDatabaseConnection to OpenConnection as the connection name.
        /// </summary>
        public const string DefaultDatabaseName = "AppDb";
        public const int NotFoundIndex = -1;
        public const int DefaultEncodingMode = 1;
        public const int StartIndex = 0;

        /// <summary>
        /// Used by IsMobileAgent. The leading and trailing ".*" let the alternation match anywhere
        /// in the user-agent string, and the regex is built with IgnoreCase, so the lowercase
        /// alternatives also match mixed-case agents.
        /// </summary>
        private const string MobileAgentPattern = ".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino).*";
        /// <summary>
        /// IsMobileAgent tests these vendor prefixes only against the first six characters of an
        /// agent string, and only when the string is longer than six characters.
        /// </summary>
        private const string MobileVendorPattern = "(htc|lg|mot|nokia|samsun|sonyer|zte).*";

        //-------------------------------------------------

        public static bool IsEmpty(string l)
        {
            // Null or zero length counts as empty; a string of only spaces is not empty.
            return (l == null || !(l.Length > 0));
        }

        //-------------------------------------------------

        public static bool AreEqual(string l, string x)
        {
            // A null first argument matches only a null second argument. Otherwise the comparison
            // goes to StringHelper.EqualsIgnoreCase, so "Feed" and "FEED" are equal.
            if (l == null)
            {
                return (x == null);
            }

            return StringHelper.EqualsIgnoreCase(l, x);
        }

        //-------------------------------------------------

        public static bool EqualsIgnoreCase(string l, string x)
        {
            // Thin wrapper over StringUtil.EqualsIgnoreCase; unlike AreEqual it adds no null
            // handling of its own.
            return StringUtil.EqualsIgnoreCase(l, x);
        }

        //-------------------------------------------------

        public static string ToLowerText(string l)
        {
            // Delegates to StringUtil.ToLower; FormatOperationName uses it to lower both halves of
            // a service key.
            return StringUtil.ToLower(l);
        }

        //-------------------------------------------------

        public static string TrimText(string l)
        {
            // Delegates to StringUtil.Trim.
            return StringUtil.Trim(l);
        }

        //-------------------------------------------------

        public static string ToOperationName(string l)
        {
            // Selects the Ops-class form of FormatOperationName, so "getItems" becomes
            // "GetOps.Items".
            return MirorelHelpers.FormatOperationName(l, MirorelHelpers.OpsNameKind);
        }

        //-------------------------------------------------

        public static string ToServiceKey(string l)
        {
            // Selects the lower-case colon form of FormatOperationName, so "getItems" becomes
            // "get:items".
            return MirorelHelpers.FormatOperationName(l, MirorelHelpers.ServiceNameKind);
        }

        //-------------------------------------------------

        internal static string FormatOperationName(string l, int x)
        {
            // Null or empty names produce null rather than an exception.
            if (l == null || l.Length == 0)
            {
                return null;
            }

            int y;
            char[] z;
            char c;
            int i;

            // y first holds the position of the last dot; it is reused as the loop counter below.
            y = l.LastIndexOf('.');
            z = l.ToCharArray();

            // Names already qualified with a dot, or already starting with an uppercase letter,
            // are not converted and yield null.
            if (y != -1 || (z[0] >= 'A' && z[0] <= 'Z'))
            {
                return null;
            }

            // Finds the first uppercase letter, which marks the split between the lowercase verb
            // prefix and the remainder.
            i = -1;
            for (y = 0; y < z.Length; y++)
            {
                c = z[y];
                if (c >= 'A' && c <= 'Z')
                {
                    i = y;
                    break;
                }
            }

            // An input with no uppercase letter, such as "items", falls through and returns null.
            if (i != -1 && i != 0)
            {
                // Subtracting 32 turns an ASCII lowercase first letter into uppercase, e.g. 'g' to
                // 'G'. Only the char array copy changes; the Substring calls below read the
                // unchanged input.
                z[0] = (char)(z[0] - 32);
                if (x == MirorelHelpers.OpsNameKind)
                {
                    // Trace for "getItems": i is 3, the prefix from the array is "Get", the
                    // remainder is "Items", and the result is "GetOps.Items".
                    return "" + new string(z, 0, i) + "Ops." + l.Substring(i);
                }
                else if (x == MirorelHelpers.ServiceNameKind)
                {
                    // Both parts are lowered, so the first letter uppercased above is lowered
                    // again: "getItems" gives "get:items".
                    return (MirorelHelpers.ToLowerText(new string(z, 0, i)) + ":" + MirorelHelpers.ToLowerText(l.Substring(i)));
                }
                else
                {
                    // Any kind value other than OpsNameKind or ServiceNameKind yields null.
                    return null;
                }
            }

            return null;
        }

        //-------------------------------------------------

        public static string NormalizeTypeName(string l, int x)
        {
            // Reverses the Ops form made by ToOperationName and may also strip a formatter
            // namespace prefix; the input is returned unchanged when neither rule applies.
            string o;
            string[] u;
            int y;

            o = l;

            // Only the last two dot-separated segments matter. Earlier segments are dropped when
            // the Ops rule fires, so "a.GetOps.Items" also becomes "getItems".
            u = StringHelper.Split(l, ".");

            if (u.Length > 1)
            {
                // The "Ops" marker is searched in the second-to-last segment; the text before it
                // is the verb prefix.
                y = u[u.Length - 2].IndexOf("Ops");
                if (y != -1)
                {
                    char[] a = u[u.Length - 2].Substring(0, y).ToCharArray();

                    // The prefix must be longer than one character and start uppercase, and adding
                    // 32 lowers it. Trace: "GetOps.Items" gives the prefix "Get", then "get", then
                    // "get" + "Items" = "getItems".
                    if (a.Length > 1 && a[0] >= 'A' && a[0] <= 'Z')
                    {
                        a[0] = (char)(a[0] + 32);
                        o = new string(a) + u[u.Length - 1];
                    }
                }
            }

            y = 0;
            // For kinds 2, 3 and 4 only, everything up to and including the fixed "...Formatters."
            // namespace prefix is cut off and the rest is lowercased, so a name ending in
            // "Formatters.Json" becomes "json".
            if (x == 2 || x == 3 || x == 4)
            {
                if ((y = o.IndexOf("MelmeTro.Formatters.")) != -1)
                {
                    o = o.Substring(y + "MelmeTro.Formatters.".Length).ToLower();
                }
            }

            return o;
        }

        //-------------------------------------------------

        public static string TypeNameOf(CachedQuery l)
        {
            // Returns the short runtime type name without its namespace; a null argument throws.
            return l.GetType().Name;
        }

        //-------------------------------------------------

        public static void AppendTraceLine(string l, ServiceRequest x)
        {
            // A null line or null request is ignored silently.
            if (l == null || x == null)
            {
                return;
            }

            // A null Body is treated as empty so the append below starts a fresh trace.
            if (x.Body == null)
            {
                x.Body = "";
            }

            // Each entry is prefixed by a tab: Body "a" plus line "b" becomes "a\tb", and the
            // first entry on a null body gives "\tb".
            x.Body += "\t" + l;
        }

        //-------------------------------------------------

        internal static bool TraceContains(string l, ServiceRequest x)
        {
            // Case-insensitive substring search over the trace built by AppendTraceLine; any null
            // input gives false.
            if (l == null || x == null || x.Body == null)
            {
                return false;
            }

            if (x.Body.ToLower().IndexOf(l.ToLower()) != -1)
            {
                return true;
            }

            return false;
        }

        //-------------------------------------------------

        internal static string EscapeChars(string l, char[] x, char z)
        {
            // Puts the escape char z before every char listed in x and doubles z itself. With x =
            // {','} and z = '\\', "a,b" becomes "a\\,b". l must not be null.
            int y, i;
            string f;
            char c;

            f = "";

            for (i = 0; i < l.Length; i++)
            {
                c = l[i];

                // The escape char is always doubled, even when it is not in x, so an escaped text
                // can be read back without ambiguity.
                if (c == z)
                {
                    f += z;
                }
                else
                {
                    for (y = 0; y < x.Length; y++)
                    {
                        if (c == x[y])
                        {
                            f += z;
                            break;
                        }
                    }
                }

                // The original char is always appended after any escape prefix.
                f += c;
            }

            return f;
        }

        //-------------------------------------------------

        internal static string XmlEncode(string l)
        {
            // Null input returns null.
            if (l == null)
            {
                return null;
            }

            // The capacity is only a starting size; entity output can grow the builder past it.
            StringBuilder x = new StringBuilder(l.Length);
            char z;

            for (int i = 0; i < l.Length; i++)
            {
                z = l[i];

                // Non-ASCII handling: a valid surrogate pair is copied raw, and every other char
                // above 127 becomes a decimal character reference, e.g. 'é' (233) becomes
                // "&#233;".
                if (z > 127)
                {
                    // A pair needs a following char, and a high surrogate is always above 0x100,
                    // so only such chars are tested for pairing.
                    if (z >= 0x100 && i < l.Length - 1)
                    {
                        if (i < l.Length - 1)
                        {
                            char y = l[i + 1];

                            if (char.IsSurrogatePair(z, y))
                            {
                                x.Append(z);
                                x.Append(y);
                                // Skips the low surrogate that was just written with its partner.
                                i++;
                                continue;
                            }
                        }
                    }

                    // Lone surrogates and other non-ASCII chars are written as numeric references
                    // of their UTF-16 code unit value.
                    x.Append("&#" + (int)z + ";");
                    continue;
                }
                else if (z < 32 && (z == '\t' || z == '\n' || z == '\r'))
                {
                    // Tab, newline and carriage return pass through. Other control chars below 32
                    // fall to the switch, whose default case appends them unchanged.
                    x.Append(z);
                    continue;
                }

                // The five XML special characters become named entities, including &apos; for the
                // single quote.
                switch (z)
                {
                    case '<': x.Append("&lt;"); break;
                    case '>': x.Append("&gt;"); break;
                    case '\'': x.Append("&apos;"); break;
                    case '"': x.Append("&quot;"); break;
                    case '&': x.Append("&amp;"); break;
                    default: x.Append(z); break;
                }
            }

            return x.ToString();
        }

        //-------------------------------------------------

        public static string RegexEscape(string l)
        {
            // Null and empty input are returned as is, since Regex.Escape rejects null.
            if (MirorelHelpers.IsEmpty(l))
            {
                return l;
            }

            return Regex.Escape(l);
        }

        //-------------------------------------------------

        public static string ResolveResourcePath(string l)
        {
            // Looks up a script file in the default registry; ResolveSource tests the same lookup
            // against null to decide whether a resource exists.
            return ScriptRegistry.ForDefaultShop().GetFile(l);
        }

        //-------------------------------------------------

        public static void SplitUrlParts(string l, DataRecord x, string[] z)
        {
            // z is an optional out array: z[0] receives the path part and z[1] the fragment
            // between '#' and '?'. Query parameters are appended to x with '#' added to each name.
            // Trace for "page#sec?a=1&b": z[0] is "sec", z[1] is "sec", and x gets "a#" = "1" and
            // "b#" = "".
            int y, a;

            if (z != null && z.Length != 0)
            {
                // By default the whole input is the path, and it stays so when there is no '?'.
                z[0] = l;
            }

            y = l.IndexOf('?');
            a = l.IndexOf('#');

            // A fragment is recognised only when '#' comes before '?' with at least one char
            // between. Without a '?', y is -1 and this test is always false.
            if (a != -1 && a + 1 < y)
            {
                string i = l.Substring(a + 1, y - a - 1);
                if (z != null && z.Length > 1)
                {
                    z[1] = i;
                }
            }
            else
            {
                // Resets a so the path step below ignores a '#' that follows the '?' or has
                // nothing before it.
                a = -1;
            }

            if (y != -1)
            {
                string[] b;

                // url
                if (z != null && z.Length != 0)
                {
                    // if we have a #, then only get that..otherwise we risk having
                    // multiple #'s in there.
                    if (a != -1 && z.Length > 1)
                    {
                        // With a fragment and room for z[1], the path slot gets the same fragment
                        // text, not the part before '#'.
                        z[0] = l.Substring(a + 1, y - a - 1);
                    }
                    else
                    {
                        z[0] = l.Substring(0, y);
                    }
                }

                // parse them
                b = l.Substring(y + 1).Split(new char[] { '&' });
                // Each piece is split at its first '=' only, so "a=b=c" gives the name "a" and the
                // value "b=c".
                if (b != null)
                {
                    for (int ccX = 0; ccX < b.Length; ccX++)
                    {
                        string cc = b[ccX];
                        string g, h;
                        string[] c = cc.Split(new char[] { '=' }, 2);

                        // Names and values are decoded with mode 3, the same mode that
                        // SerializeQueryString and EncodeQueryValue use to encode.
                        g = StringUtilities.Decode(3, c[0]);
                        h = "";

                        // Pieces with an empty name, such as those from "&&" or "=x", are dropped.
                        if (!g.Equals(""))
                        {
                            if (c.Length > 1)
                            {
                                h = StringUtilities.Decode(3, c[1]);
                            }

                            // Each decoded name is stored with a trailing "#", so "a" is stored as
                            // "a#".
                            x.AppendValue(g + "#", h);
                        }
                    }
                }
            }
        }

        //-------------------------------------------------

        internal static string NowIsoTimestamp()
        {
            // Local time as year-month-day, a literal 'T', 24-hour time and a signed offset such
            // as +02:00.
            return System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        //-------------------------------------------------

        internal static string FormatTimestamp(long l)
        {
            // AttributeHelper.ToTicks turns the input into .NET ticks. The DateTime built from
            // them has unspecified kind, so "zzz" prints the machine's local offset.
            long l2 = AttributeHelper.ToTicks(l);
            DateTime f = new DateTime(l2);

            return f.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        //-------------------------------------------------

        internal static string SerializeQueryString(DataRecord l)
        {
            StringBuilder cookieStr = new StringBuilder();
            ObjectList3 props = l.GetNames(null, false);

            // Sorting makes the output independent of insertion order: b=2 added before a=1 still
            // serializes as "a=1&b=2".
            props.Sort();

            for (int i = 0; i < props.Size(); i++)
            {
                string key = (string)props.Get(i);
                string v = l.GetString(key, false);

                if (i != 0)
                {
                    cookieStr.Append('&');
                }

                // Key and value are both encoded with mode 3, matching the decoding in
                // SplitUrlParts.
                cookieStr.Append(StringUtilities.Encode(3, key));
                cookieStr.Append('=');
                cookieStr.Append(StringUtilities.Encode(3, v));
            }

            return cookieStr.ToString();
        }

        //-------------------------------------------------

        public static IRecordStore OpenSource(string l, string x)
        {
            // No request context is given, so ResolveSource skips resource lookup and the
            // factories always build ResourceOperation.
            return ResolveSource(null, l, x);
        }

        //-------------------------------------------------

        public static IRecordStore CreateDatabaseSource(RequestContext l, string x)
        {
            // A null context, or settings without UseAggregate, selects ResourceOperation.
            if (l != null && l.GetSettings().UseAggregate)
            {
                return new AggregateOperation(l, x);
            }
            else
            {
                return new ResourceOperation(l, x);
            }
        }

        //-------------------------------------------------

        public static IRecordStore CreateCompiledSource(RequestContext l, string x, string z)
        {
            // Same selection rule as CreateDatabaseSource; the extra argument z goes to whichever
            // constructor is chosen.
            if (l != null && l.GetSettings().UseAggregate)
            {
                return new AggregateOperation(l, x, z);
            }
            else
            {
                return new ResourceOperation(l, x, z);
            }
        }

        //-------------------------------------------------

        public static IRecordStore ResolveSource(RequestContext l, string x, string z)
        {
            // k holds the lower-cased URL without its query and is used only for matching. z keeps
            // the original case and is what most stores receive.
            string k = "";

            IRecordStore a = null;

            if (z == null || z.Length <= 0)
            {
                // Null or empty URLs fail fast with a MirorelException.
                throw new MirorelException("mirorel:url_check", "The URL was null or empty.");
            }

            int i = z.IndexOf('?');
            int f = z.IndexOf('#');
            // b is the earlier of '#' and '?' and only decides whether a cut is made.
            int b = (f != -1 && (f < i)) ? f : i;

            k = z.ToLower();

            if (b != -1)
            {
                // The cut is made at the '?' position.
                k = k.Substring(0, i);
            }

            if (l != null && l.GetSettings().ResolveResources)
            {
                bool j = false;

                if (l.GetSettings().AppDirectory != null)
                {
                    // The existence check joins the app directory and the lower-cased name through
                    // ResolveAgainst.
                    if (l.GetSettings().AppDirectory.Length > 0 && new CommandDetector(MirorelHelpers.ResolveAgainst(l.GetSettings().AppDirectory, k)).Exists())
                    {
                        j = true;
                    }
                }

                if (!j && ScriptRegistry.ForDefaultShop().GetFile(k.ToUpper()) != null)
                {
                    z = "resource://" + z.ToUpper();
                    k = z.ToLower();
                }

            }

            if (k.StartsWith("http://") || k.StartsWith("https://"))
            {
                throw new MirorelException("mirorel:engine", "This version of the MelmeTro Engine does not support remote (http) calls.");
            }
            else if (k.StartsWith("rsbcache://local/"))
            {
                // The original-case URL z is handed to the cached feed source.
                a = new CachedFeedSource(z);
            }
            else if (k.StartsWith("file://"))
            {
                string j0 = CombinePath(l, x, k.Substring("file://".Length));
                a = new FileCall("file://" + j0);
            }
            else if (k.StartsWith("resource://"))
            {
                // Only .mirorel and .rsd resources are executable; any other resource extension
                // throws.
                if (k.EndsWith(".mirorel") || k.EndsWith(".rsd"))
                {
                    a = MirorelHelpers.CreateDatabaseSource(l, z);
                }
                else
                {
                    throw new MirorelException("mirorel:call", "Only .mirorel resources can be executed using a resource:// call.");
                }
            }
            else if (k.StartsWith("compiled://") || k.StartsWith("template://") || k.EndsWith(".xlsx"))
            {
                a = MirorelHelpers.CreateCompiledSource(l, z, x);
            }
            else if (k.StartsWith("database://"))
            {
                a = MirorelHelpers.CreateDatabaseSource(l, z);
            }
            else if (k.EndsWith(".mirorel") || k.EndsWith(".rst") || k.EndsWith(".rsd") || k.EndsWith(".rsc") || k.EndsWith(".rse"))
            {
                // Bare script paths with one of these extensions are joined to base x before a
                // database source is built.
                string j1 = CombinePath(l, x, z);

                if (a == null)
                {
                    a = MirorelHelpers.CreateDatabaseSource(l, j1);
                }
            }
            else
            {
                // Anything else, including unknown schemes, becomes an OperationRunner over the
                // original URL.
                a = new OperationRunner(z);
            }

            return a;
        }

        //-------------------------------------------------

        public static string GetParentDirectory(string l)
        {
            // The directory part is made absolute. A null or empty directory is returned
            // unchanged: null for a root such as "C:\\" and "" for a bare file name.
            string f = l;

            f = Path.GetDirectoryName(l);

            if (!String.IsNullOrEmpty(f))
            {
                f = Path.GetFullPath(f);
            }

            return f;
        }

        //-------------------------------------------------

        public static NameValueRecord ResolveScriptPath(RequestContext l, string x)
        {
            // Returns a record whose Name is the resolved path with the original query re-attached
            // and whose Value is that path's parent directory; empty input gives an empty record.
            NameValueRecord z = new NameValueRecord();
            string f = x;
            string y = "";

            if (MirorelHelpers.IsEmpty(x))
            {
                return z;
            }

            // The query is split off so only the path is resolved; it is restored at the end.
            int i = x.IndexOf('?');
            if (i != -1)
            {
                f = x.Substring(0, i);
                y = x.Substring(i);
            }

            try
            {
                FileServiceRouter j = new FileServiceRouter(l);

                // The lookup through the default user runs only when such a user is configured.
                if (!MirorelHelpers.IsEmpty(ServiceHost.DefaultUser))
                {
                    // Runs when the path does not exist or ReadText returns "dir" for it.
                    if (!j.Exists(f, "") || j.ReadText(f, "").Equals("dir"))
                    {
                        string b = f;

                        // Relative paths are made absolute through ResolveFilePath before the
                        // prefixes are trimmed.
                        if (!new CommandDetector(b).IsAbsolute())
                        {
                            b = MirorelHelpers.ResolveFilePath(l, b);
                        }

                        // The locale is normalised to forward slashes with a trailing slash, so
                        // the prefix test works for either separator style.
                        string a = l.responseState.Locale.Replace("\\", "/");

                        if (!a.EndsWith("/"))
                        {
                            a = a + "/";
                        }

                        b = b.Replace("\\", "/");

                        // Removes the locale prefix and then a leading "~/". With locale
                        // "C:/site/", "C:/site/feeds/a.mirorel" becomes "feeds/a.mirorel".
                        if (b.StartsWith(a))
                        {
                            b = b.Substring(a.Length);
                        }
                        if (b.StartsWith("~/"))
                        {
                            b = b.Substring(2);
                        }

                        // Child context with a cloned response state and a cleared Accept, so the
                        // lookup does not change the caller's response state.
                        RequestContext h = l.NewChildContext(l.GetEventTarget(), l.InputStream, l.OutputStream);
                        h.responseState = ServiceRequest.Clone(l.responseState);
                        h.responseState.Accept = null;

                        CallFacade c = new CallFacade(h);
                        DataRow2 g = ((RequestContext3)c).CreateItem();

                        // The relative path goes in "path"; "apppath" and "filepath" are added
                        // only when a default context source exists.
                        g.SetAttributeValue("path", b);

                        // set web app if we have it
                        IStringAccessor w = ContextProvider.GetDefaultContext() == null ? null : ContextProvider.GetDefaultContext().GetSource();
                        if (w != null)
                        {
                            g.SetAttributeValue("apppath", w.GetRaw());
                            g.SetAttributeValue("filepath", w.GetValue());
                        }


                        // Only the first result counts, and only if its "isfound" value converts
                        // to true; otherwise f keeps the original path.
                        DataRow2[] r = ((RequestContext3)c).QueryItems(ServiceHost.DefaultUser, g);
                        if (r != null && r.Length > 0 && StringUtil.ToBool(r[0].GetValue("isfound"), false))
                        {
                            f = r[0].GetValue("path");
                        }
                    }
                }
            }
            catch (System.IO.IOException) { }

            // IOExceptions from the lookup are swallowed above, so any failure falls back to the
            // unresolved path.
            z.Name = f + y;
            // The parent directory is computed from the path without its query.
            z.Value = MirorelHelpers.GetParentDirectory(f);

            return z;
        }

        //-------------------------------------------------

        public static string GetServerRoot()
        {
            // Builds scheme, host, optional port and absolute path of the current request. The
            // port is included only when IsDefaultPort is false, and any failure returns "".
            string s = "";

            if (ContextProvider.GetDefaultContext() != null)
            {
                try
                {
                    UriWrapper f = new UriWrapper(ContextProvider.GetDefaultContext().GetSource().GetCode());
                    string p = f.IsDefaultPort() ? "" : ":" + f.GetPort();
                    s = f.GetScheme() + "://" + f.GetHost() + p + f.GetAbsolutePath();
                }
                catch (System.Exception) { }
            }

            return s;
        }

        //-------------------------------------------------

        public static string GetRequestUrl()
        {
            string s = "";

            if (ContextProvider.GetDefaultContext() != null)
            {
                IStringAccessor l = ContextProvider.GetDefaultContext().GetSource();
                try
                {
                    UriWrapper x = new UriWrapper(l.GetCode());
                    string p = x.IsDefaultPort() ? "" : ":" + x.GetPort();
                    // Same as GetServerRoot except that the path part comes from the source's
                    // GetRaw rather than the parsed absolute path; returns "" without a default
                    // context or on any error.
                    s = x.GetScheme() + "://" + x.GetHost() + p + l.GetRaw();
                }
                catch (System.Exception) { }
            }

            return s;
        }

        //-------------------------------------------------

        public static string TryReadFile(string l)
        {
            // Uses a file router with no context and returns null on any exception instead of
            // throwing.
            IStorage x = new FileServiceRouter(null);

            try
            {
                return x.ReadAll(l);
            }
            catch (System.Exception) { }

            return null;
        }

        //-------------------------------------------------

        public static bool BytesEqual(byte[] l, byte[] x)
        {
            // Both null counts as equal and exactly one null as unequal. Otherwise lengths are
            // compared, then bytes in order, stopping at the first difference, so {1,2} and {1,3}
            // differ at index 1.
            if (l == null && x == null)
            {
                return true;
            }
            if (l == null || x == null)
            {
                return false;
            }

            if (l.Length != x.Length)
            {
                return false;
            }

            for (int i = 0; i < l.Length; i++)
            {
                if (l[i] != x[i])
                {
                    return false;
                }
            }

            return true;
        }

        //-------------------------------------------------

        public static byte[] ComputeSha1OfText(string l)
        {
            // The text goes through StringUtilities.ToBytes before hashing, so the digest depends
            // on that conversion; the result is the 20-byte SHA-1 digest.
            byte[] z = StringUtilities.ToBytes(l);
            byte[] k = null;

            try
            {
                k = System.Security.Cryptography.SHA1.Create().ComputeHash(z);
            }
            catch (System.Exception)
            {
                // Failures to create or run the hash are rethrown as a MirorelException with code
                // "mirorelSignScript"; the original exception is not attached.
                throw new MirorelException("mirorelSignScript", "Could not compute hash.");
            }

            return k;
        }

        //-------------------------------------------------

        public static byte[] ComputeSha1Bytes(byte[] l)
        {
            byte[] z = null;

            try
            {
                // Same hashing on raw bytes, with the same error wrapping.
                z = System.Security.Cryptography.SHA1.Create().ComputeHash(l);
            }
            catch (System.Exception)
            {
                throw new MirorelException("mirorelSignScript", "Could not compute hash.");
            }

            return z;
        }

        //-------------------------------------------------

        public static string ReadFileContent(RequestContext3 l, string x, bool z)
        {
            // z true selects "", which makes ReadFileWithEncoding use its default text conversion;
            // false selects UTF-8.
            return MirorelHelpers.ReadFileWithEncoding(l, x, z ? "" : "utf-8");
        }

        //-------------------------------------------------

        public static string ReadFileWithEncoding(RequestContext3 l, string x, string z)
        {
            // The whole file is buffered in memory before it is decoded.
            ByteBuffer5 k = new ByteBuffer5();
            System.IO.Stream j = null;

            try
            {
                RequestContext a = null;

                // A non-null l must be a CallFacade; its RequestContext scopes the file router.
                if (l != null)
                {
                    a = ((CallFacade)l).GetContext();
                }

                j = ((FileService)new FileServiceRouter(a)).OpenRead(x, "r", false);

                byte[] i = new byte[10240];
                int f = 0;
                // Reads 10240-byte chunks until Read returns 0.
                while ((f = j.Read(i, 0, 10240)) > 0)
                {
                    k.Write(i, 0, f);
                }
            }
            catch (System.IO.IOException e)
            {
                // IO failures become a MirorelException carrying the file name and the message;
                // other exception types pass through unchanged.
                throw new MirorelException("CRSBUtils", "Could not read the file " + x + ". " + MailException.GetMessage(e));
            }
            finally
            {
                // Errors while closing are ignored so they cannot replace the read result or the
                // exception already in flight.
                try
                {
                    if (j != null)
                    {
                        j.Close();
                    }
                }
                catch (System.Exception) { }
            }

            // An empty encoding name uses StringUtilities.ToText; any other name decodes through
            // StringUtilities.GetString with that encoding.
            if (IsEmpty(z))
            {
                return StringUtilities.ToText(k.ToArray());
            }

            return StringUtilities.GetString(k.ToArray(), z);
        }

        //-------------------------------------------------

        public static string ReadFileUtf8(RequestContext3 l, string x)
        {
            // Always decodes as UTF-8.
            return MirorelHelpers.ReadFileContent(l, x, false);
        }

        //-------------------------------------------------

        internal static string ComputeMd5Key(RequestContext l, string x, string z)
        {
            // The key is the MD5 digest of the ASCII bytes of x followed by z, rendered through
            // ToHexString.
            string k = x + z;

            return MirorelHelpers.ToHexString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(k)));
        }

        //-------------------------------------------------

        internal static string ComputeFileKey(RequestContext l, string x)
        {
            String z = "";

            FileService k = (FileService)l.GetService("file.service");
            try
            {
                // The file size is appended to the path before hashing, so the key changes when
                // the size changes. If the size lookup throws, the key is the hash of the path
                // alone.
                z += k.GetFileSize(x);
            }
            catch (Exception) { }

            return MirorelHelpers.ComputeMd5Key(l, x, z);
        }

        //-------------------------------------------------

        public static string GetFileExtension(string l)
        {
            // The extension includes its leading dot, so "feed.mirorel" gives ".mirorel"; null
            // when there is none.
            if (Path.HasExtension(l) == true)
            {
                return Path.GetExtension(l);
            }

            return null;
        }

        //-------------------------------------------------

        public static string GetFileName(string l)
        {
            // A "~" path is first expanded through the default context's Pad, so the result is the
            // last segment of the expanded path.
            IRecordView x = ContextProvider.GetDefaultContext();
            if (x != null && l.StartsWith("~"))
            {
                l = x.Pad(l);
            }

            l = Path.GetFileName(l);

            return l;
        }

        //-------------------------------------------------

        public static string GetAbsolutePath(string l)
        {
            // A relative input resolves against the process's current directory.
            l = Path.GetFullPath(l);

            return l;
        }

        //-------------------------------------------------

        internal static int ParseIntOrZero(string l)
        {
            // Any unparsable input, including null, gives 0, so "0" and "abc" cannot be told apart
            // here; IsInteger makes that distinction.
            int x = 0;

            try
            {
                x = int.Parse(l);
            }
            catch (System.Exception) { }

            return x;
        }

        //-------------------------------------------------

        public static string ChangeMirorelExtension(string l, string x)
        {
            string z = null;

            // Works on the file name only, so the directory is dropped: "feeds/a.mirorel" with
            // "rss" gives "a.rss". Names not ending in ".mirorel" give null, and 8 is the length
            // of ".mirorel".
            string s = MirorelHelpers.GetFileName(l);

            if (s != null && s.EndsWith(".mirorel"))
            {
                z = s.Substring(0, s.Length - 8) + "." + x;
            }

            return z;
        }

        //-------------------------------------------------

        public static string GetPathRoot(string l)
        {
            // Returns the root of the path, e.g. "C:\\" for a rooted Windows path and "" for a
            // relative one.
            l = Path.GetPathRoot(l);

            return l;
        }

        //-------------------------------------------------

        public static string GetStackTrace(System.Exception l)
        {
            // A null exception argument throws.
            return l.StackTrace;
        }

        //-------------------------------------------------

        public static string StripQueryString(string l)
        {
            // Removes everything from the first '?', so "a.mirorel?x=1" becomes "a.mirorel".
            int i = l.IndexOf('?');
            if (i != -1)
            {
                l = l.Substring(0, i);
            }

            return l;
        }

        //-------------------------------------------------

        internal static string EncodeUrlSafeText(string l)
        {
            // Encodes with mode 8, the same mode ToHexString applies to bytes.
            return StringUtilities.Encode(8, l);
        }

        //-------------------------------------------------

        internal static string ToHexString(byte[] l)
        {
            // ComputeMd5Key renders its digest through this method.
            return StringUtilities.ToText(StringUtilities.EncodeBytes(8, l));
        }

        //-------------------------------------------------

        internal static string EncodeUtf8Text(string l)
        {
            // Mode 1 is shared by this method, DecodeUtf8Text, EncodeUtf8Bytes and
            // DecodeUtf8Bytes.
            return StringUtilities.Encode(1, l);
        }

        //-------------------------------------------------

        internal static string DecodeUtf8Text(string l)
        {
            // Uses the same mode 1 as EncodeUtf8Text.
            return StringUtilities.Decode(1, l);
        }

        //-------------------------------------------------

        internal static byte[] GetUtf8Bytes(string l)
        {
            // Delegates to StringUtilities.GetUtf8Bytes.
            return StringUtilities.GetUtf8Bytes(l);
        }

        //-------------------------------------------------

        public static string EncodeUtf8Bytes(byte[] l)
        {
            // Encodes the bytes with mode 1 and converts the output to text through
            // StringUtilities.ToText.
            return StringUtilities.ToText(StringUtilities.EncodeBytes(1, l));
        }

        //-------------------------------------------------

        public static byte[] DecodeUtf8Bytes(byte[] l)
        {
            // Byte-level counterpart of DecodeUtf8Text with the same mode 1.
            return StringUtilities.DecodeBytes(1, l);
        }

        //-------------------------------------------------

        public static string ToSafeLowerName(string l)
        {
            // Accepts only ASCII letters and digits and lowercases uppercase letters; any other
            // char makes the whole result null. "Feed2" gives "feed2", "my-feed" gives null, and
            // empty input gives "".
            if (l == null)
            {
                return null;
            }

            string x = "";
            for (int z = 0; z < l.Length; z++)
            {
                char i = l[z];

                if (i >= 'A' && i <= 'Z')
                {
                    x += ((char)(i + 32)).ToString();
                }
                else if (i >= 'a' && i <= 'z' || i >= '0' && i <= '9')
                {
                    x += i;
                }
                else
                {
                    return null;
                }
            }

            return x;
        }

        //-------------------------------------------------

        public static string ToSafeIdentifier(string l)
        {
            // Like ToSafeLowerName but never rejects input: a disallowed first char becomes 'a'
            // and later ones become '_'. Trace: "-My Feed" gives "a", "my", "_", "feed", so
            // "amy_feed".
            if (l == null)
            {
                return null;
            }

            string x = "";
            for (int z = 0; z < l.Length; z++)
            {
                char i = l[z];

                if (i >= 'A' && i <= 'Z')
                {
                    x += ((char)(i + 32)).ToString();
                }
                else if (i >= 'a' && i <= 'z' || i >= '0' && i <= '9')
                {
                    x += i;
                }
                else if (z == 0)
                {
                    x += "a";
                }
                else
                {
                    x += "_";
                }
            }

            return x;
        }

        //-------------------------------------------------

        internal static bool IsInteger(string l)
        {
            // True only when int.Parse succeeds; null, blank text and out-of-range values such as
            // "99999999999" give false.
            bool x = false;

            try
            {
                int.Parse(l);
                x = true;
            }
            catch (System.Exception) { }

            return x;
        }

        //-------------------------------------------------

        internal static bool HasText(string l)
        {
            // True for non-null text other than "", the inverse of IsEmpty.
            if (l != null && !l.Equals(""))
            {
                return true;
            }

            return false;
        }

        //-------------------------------------------------

        internal static ConnectionOptions ParseMirorelName(string l)
        {
            // Default variant that folds uppercase letters to lowercase.
            return MirorelHelpers.ParseMirorelNameWithCase(l, false);
        }

        //-------------------------------------------------

        internal static ConnectionOptions ParseMirorelNameWithCase(string l, bool x)
        {
            // x true keeps uppercase letters as written.
            return MirorelHelpers.ParseMirorelNameCore(l, x);
        }

        //-------------------------------------------------

        internal static ConnectionOptions ParseMirorelNameCore(string l, bool x)
        {
            // Parses names of the form [@][token:]scheme[#port] with a state machine held in j;
            // null means the name is rejected. Trace for "ns:Items#8080": Token "ns", Scheme
            // "items", Host "8080", Port 8080, Query "ns:items", Path "ns:items#8080".
            if (l == null || l.Equals(""))
            {
                return null;
            }

            ConnectionOptions z = new ConnectionOptions();

            int j;
            char c;

            StringBuilder y = new StringBuilder();
            // The parse starts in StateStart; the other states are StateScheme after the token's
            // ':', StateFragment after '#', and StateAt after a leading '@'.
            j = MirorelHelpers.StateStart;
            for (int f = 0; f < l.Length; f++)
            {
                c = l[f];

                if ((c >= 'a' && c <= 'z') || (c == '_' || c == '-' || c == '@'))
                {
                    // Only a leading '@' switches to StateAt and sets Secure; an '@' anywhere else
                    // is kept as text.
                    if (f == 0 && c == '@')
                    {
                        j = MirorelHelpers.StateAt;
                        z.Secure = true;
                        continue;
                    }

                    // After '#' only digits and other punctuation are allowed, so lowercase
                    // letters, '_', '-' and '@' reject the name.
                    if (j == MirorelHelpers.StateFragment)
                    {
                        return null;
                    }
                    y.Append(c);
                    continue;
                }
                else if (c >= 'A' && c <= 'Z')
                {
                    if (j == MirorelHelpers.StateFragment)
                    {
                        return null;
                    }

                    // Uppercase is lowered unless case preservation is requested or the state is
                    // StateAt, where the recursive parse at the end lowers it.
                    if (j != MirorelHelpers.StateAt)
                    {
                        y.Append((char)(x ? c : (c + 32)));
                    }
                    else
                    {
                        y.Append(c);
                    }
                    continue;
                }
                else if (c >= '0' && c <= '9')
                {
                    y.Append(c);
                    continue;
                }
                else if (c == ':')
                {
                    // The first ':' in the start or '@' state ends the token, stored as null when
                    // empty, and moves to StateScheme; a later ':' is kept as text.
                    if (j == MirorelHelpers.StateStart || j == MirorelHelpers.StateAt)
                    {
                        z.Token = y.Length > 0 ? y.ToString() : null;
                        y.Length = 0;
                        j = MirorelHelpers.StateScheme;
                        continue;
                    }
                    else
                    {
                        y.Append(c);
                        continue;
                    }
                }
                else if (c == '#')
                {
                    // In StateAt the '#' is kept as text for the recursive parse.
                    if (j == MirorelHelpers.StateAt)
                    {
                        y.Append(c);
                        continue;
                    }

                    // '#' is rejected when it starts the name, repeats, or follows a '*'.
                    // Otherwise the buffer becomes Scheme, Realm is set, and the rest is read as a
                    // port.
                    if (y.Length == 0)
                    {
                        return null;
                    }
                    if (j == MirorelHelpers.StateFragment)
                    {
                        return null;
                    }
                    if (z.Persistent)
                    {
                        return null;
                    }
                    z.Scheme = y.ToString();
                    z.Realm = true;
                    y.Length = 0;
                    j = MirorelHelpers.StateFragment;
                    continue;
                }
                else if (c == '*')
                {
                    // '*' is not allowed in the port. Elsewhere it sets Persistent and stays in
                    // the text, so "items*" gives Scheme "items*".
                    if (j == MirorelHelpers.StateFragment)
                    {
                        return null;
                    }
                    if (j == MirorelHelpers.StateAt)
                    {
                        y.Append(c);
                        continue;
                    }

                    z.Persistent = true;
                    y.Append(c);
                    continue;
                }

                // Remaining characters such as '.' or '/' are kept in every state; after '#' they
                // make the port parse fail later.
                if (j == MirorelHelpers.StateAt)
                {
                    y.Append(c);
                    continue;
                }
                y.Append(c);
                continue;
            }


            // The leftover buffer is assigned according to the state the loop ended in.
            if (y.Length > 0)
            {
                if (j == MirorelHelpers.StateAt)
                {
                    // The '@' form parses the rest again with case folding, and it must be valid
                    // on its own. Only the inner Scheme is kept, so "@Feed" gives "@feed" and any
                    // inner token or port is dropped.
                    ConnectionOptions k = MirorelHelpers.ParseMirorelName(y.ToString());

                    if (k == null)
                    {
                        return null;
                    }
                    z.Scheme = "@" + k.Scheme;
                }
                else if (j == MirorelHelpers.StateFragment)
                {
                    z.Host = y.ToString();

                    try
                    {
                        // The port must parse as a nonzero integer; "items#0" and "items#8.1" are
                        // rejected.
                        z.Port = int.Parse(z.Host);
                        if (z.Port == 0)
                        {
                            return null;
                        }
                    }

                    catch (System.Exception) { return null; }
                }
                else
                {
                    z.Scheme = y.ToString();
                }
            }

            // A name with no scheme, such as "ns:", ends here and returns null.
            if (z.Scheme != null)
            {
                // The capacity reserves room for ':' and '#'; the builder grows if the host is
                // appended.
                StringBuilder a = new StringBuilder((z.Token != null ? z.Token.Length : 0) + z.Scheme.Length + 2);

                if (z.Token != null)
                {
                    a.Append(z.Token + ':');
                }
                a.Append(z.Scheme);
                // Query is the token-qualified name without the port; Path adds "#" and the host
                // when one was parsed.
                z.Query = z.Token == null ? z.Scheme : a.ToString();

                if (z.Host != null)
                {
                    a.Append('#' + z.Host);
                }
                z.Path = a.ToString();

                return z;
            }

            return null;
        }

        //-------------------------------------------------

        internal static string NormalizeItemName(string l)
        {
            // Item names may contain only ASCII letters, digits and '_', and letters are lowered:
            // "My_Item2" gives "my_item2". Null, empty input or any other char, as in "my-item",
            // throws with code mirorel:name_check.
            StringBuilder x = new StringBuilder();

            if (l == null || l.Equals(""))
            {
                throw new MirorelException("mirorel:name_check", "The item name was null or empty.");
            }

            for (int z = 0; z < l.Length; z++)
            {
                char i = l[z];

                if (i >= 'A' && i <= 'Z')
                {
                    x.Append((char)(i + 32));
                }
                else if (i >= 'a' && i <= 'z' || i >= '0' && i <= '9')
                {
                    x.Append(i);
                }
                else if (i == '_')
                {
                    x.Append(i);
                }
                else
                {
                    throw new MirorelException("mirorel:name_check", "The item name '" + l + "' is not a valid MelmeTro item name.");
                }
            }

            return x.ToString();
        }

        //-------------------------------------------------

        public static ObjectList3 FilterMatchingItems(string l, string x)
        {
            // Lists the file names of directory l through CommandDetector and keeps those that
            // match wildcard x; a null listing gives an empty list.
            ObjectList3 z = new ObjectList3();
            CommandDetector j = new CommandDetector(l);
            string[] a = j.ListFiles();
            if (a != null)
            {
                for (int i = 0; i < a.Length; i++)
                {
                    string f = a[i];

                    if (WildcardMatcher.Match(f, x))
                    {
                        z.Add(f);
                    }
                }
            }
            return z;
        }

        //-------------------------------------------------

        public static string ResolveFilePath(RequestContext l, string x)
        {
            // Resolution order: empty input gives "". A "~" path is expanded by the default
            // context's Pad or, without one, handed to CombinePath. Other paths are joined to the
            // scope directory when a context exists. Finally a non-http relative result is made
            // absolute against the current directory.
            string z = x;

            if (z == null || z.Length <= 0)
            {
                return "";
            }

            if (z[0] == '~')
            {
                IRecordView y = ContextProvider.GetDefaultContext();
                if (y != null)
                {
                    z = y.Pad(z);
                }
                else if (l != null)
                {
                    // Without a default context, CombinePath resolves the "~" itself against the
                    // response state's Locale.
                    z = MirorelHelpers.CombinePath(l, (string)l.Scope.GetDirectory(), z);
                }
            }
            else if (l != null &&
                !x.StartsWith("http://") && !x.StartsWith("https://"))
            {
                z = MirorelHelpers.CombinePath(l, (string)l.Scope.GetDirectory(), z);
            }

            // The http tests read the original x; an already rooted z is returned as is.
            if (!x.StartsWith("http://") && !x.StartsWith("https://") && !System.IO.Path.IsPathRooted(z))
            {
                z = System.IO.Path.GetFullPath(z);
            }

            return z;
        }

        //-------------------------------------------------

        public static string NormalizeRootPath(string l)
        {
            // Makes a path relative to the application root: forward slashes, the root prefix
            // removed (case-sensitive), then one leading '/' removed. With root "C:/site",
            // "C:\\site\\feeds\\a.rss" becomes "/feeds/a.rss" and then "feeds/a.rss". Empty input
            // is returned unchanged.
            IRecordView x = ContextProvider.GetDefaultContext();

            if (!MirorelHelpers.IsEmpty(l))
            {
                l = MirorelHelpers.ToForwardSlashes(l);

                string z = "";

                if (x != null)
                {
                    z = x.Pad("~");
                }
                else
                {
                    // Without a default context, TemplateEngine.GetHostInfo supplies the root.
                    z = TemplateEngine.GetHostInfo();
                }

                if (!MirorelHelpers.IsEmpty(z))
                {
                    z = MirorelHelpers.ToForwardSlashes(z);

                    if (l.StartsWith(z))
                    {
                        l = l.Substring(z.Length);
                    }
                    // The leading slash is stripped only when a non-empty root was found.
                    if (l.StartsWith("/"))
                    {
                        l = (l.Length > 1) ? l.Substring(1) : "";
                    }
                }
            }

            return l;
        }

        //-------------------------------------------------

        public static string ResolveAgainst(string l, string x)
        {
            // No request context is passed, so a "~" path is expanded only through a default
            // context.
            return MirorelHelpers.CombinePath(null, l, x);
        }

        //-------------------------------------------------

        public static string CombinePath(RequestContext l, string x, string z)
        {
            // Null z gives null, and an empty z gives the base x.
            if (z == null)
            {
                return null;
            }

            if (z.Length == 0)
            {
                return x;
            }

            string f = z;

            // With a default context, a "~" path is expanded through Pad and its query is kept
            // aside, so "~/a.mirorel?x=1" has only its path padded before "?x=1" is appended
            // again.
            if (f[0] == '~')
            {
                IRecordView y = ContextProvider.GetDefaultContext();
                if (y != null)
                {
                    string s = "";
                    int i = -1;

                    if ((i = f.IndexOf('?')) != -1)
                    {
                        s = f.Substring(i);
                        f = f.Substring(0, i);
                    }

                    f = y.Pad(f);

                    f += s;

                    return f;
                }
                else if (l != null)
                {
                    // Without a default context, "~" alone gives the Locale. A longer path has
                    // every "~/" removed and is joined to the Locale recursively, so
                    // "~/feeds/a.mirorel" resolves as "feeds/a.mirorel" under the Locale.
                    if (z.Length > 1)
                    {
                        return MirorelHelpers.CombinePath(l, l.responseState.Locale, z.Replace("~/", ""));
                    }
                    else
                    {
                        return l.responseState.Locale;
                    }
                }
            }

            // A rooted z, or an empty base, is returned unchanged; otherwise Path.Combine joins
            // them. A "~" path with no context at all also ends up here.
            if (!System.IO.Path.IsPathRooted(z) && !MirorelHelpers.IsEmpty(x))
            {
                f = System.IO.Path.Combine(x, z);
            }

            return f;
        }

        //-------------------------------------------------

        public static string ToForwardSlashes(string l)
        {
            // A null argument throws.
            return l.Replace("\\", "/");
        }

        //-------------------------------------------------

        public static ObjectList3 SplitTokens(string l, string x)
        {
            // Splits on any char of x (default space, comma and tab), trims each token and drops
            // empty ones. "a, b,,c" gives a, b, c; with x ";", "a ; b" gives "a" and "b".
            ObjectList3 k = new ObjectList3();
            string c;
            int i;
            char z;
            int j;

            if (x == null)
            {
                x = " ,\t";
            }

            c = "";
            for (i = 0; i < l.Length; i++)
            {
                z = l[i];

                for (j = 0; j < x.Length; j++)
                {
                    if (z == x[j])
                    {
                        // Consecutive delimiters produce no empty tokens.
                        if (c.Equals(""))
                        {
                            break;
                        }

                        k.Add(c.Trim());
                        c = "";
                        break;
                    }
                }

                // j reaching x.Length means no delimiter matched, so the char belongs to the
                // current token.
                if (j == x.Length)
                {
                    c += z;
                }
            }

            if (!c.Equals(""))
            {
                k.Add(c.Trim());
            }

            return k;
        }

        //-------------------------------------------------

        internal static string BuildEncodedQuery(DataRecord l)
        {
            // Emits one name=value pair per value and repeats the name for multiple values,
            // joining pairs with '&'. a=[1,2] and b=[""] give "a=1&a=2&b= ".
            ObjectList3 props = l.GetNames("*", true);
            StringBuilder x = new StringBuilder();

            for (int i = 0; i < props.Size(); i++)
            {
                if (i != 0)
                {
                    x.Append("&");
                }

                string name = (string)props.Get(i);
                ObjectList3 values = l.GetValues(name, true);

                for (int j = 0; j < values.Size(); j++)
                {
                    if (j != 0)
                    {
                        x.Append("&");
                    }

                    x.Append(MirorelHelpers.EncodeQueryValue(name));
                    string val = MirorelHelpers.EncodeQueryValue((string)values.Get(j));
                    // An empty encoded value becomes a single space, so such values still get an
                    // "=".
                    if (val.Equals(""))
                    {
                        val = " ";
                    }

                    if (!val.Equals(""))
                    {
                        x.Append("=");
                        x.Append(val);
                    }
                }
            }

            return x.ToString();
        }

        //-------------------------------------------------

        public static string DecodeQueryValue(string l)
        {
            // Null or empty text is returned unchanged; otherwise it is decoded with the same mode
            // 3 as SplitUrlParts.
            if (l == null || l.Length <= 0)
            {
                return l;
            }

            return StringUtilities.Decode(3, l);
        }

        //-------------------------------------------------

        public static string EncodeQueryValue(string l)
        {
            // Null or empty text is returned unchanged; otherwise it is encoded with the same mode
            // 3 as SerializeQueryString.
            if (l == null || l.Length <= 0)
            {
                return l;
            }

            return StringUtilities.Encode(3, l);
        }

        //-------------------------------------------------

        internal static string SanitizeFileName(string l)
        {
            // Each of these characters is replaced with '_'; ':' is not in the list and stays.
            char[] x = new char[] { '"', '/', '*', '<', '>', '?', '\\', '|' };
            int i = 0;
            int j = 0;

            if (l == null || l.Equals(""))
            {
                return "";
            }

            // Only the first backslash becomes '.', and later ones become '_' through the list:
            // "a\\b\\c" gives "a.b_c", and "x*?.txt" gives "x__.txt".
            if ((i = l.IndexOf("\\")) != -1)
            {
                l = l.Substring(0, i) + "." + l.Substring(i + 1);
            }

            string y = "";
            for (i = 0; i < l.Length; i++)
            {
                for (j = 0; j < x.Length; j++)
                {
                    if (l[i] == x[j])
                    {
                        break;
                    }
                }

                if (j != x.Length)
                {
                    y += "_";
                }
                else
                {
                    y += l[i];
                }
            }

            return y;
        }

        //-------------------------------------------------

        public static bool RegexMatches(string l, string x)
        {
            // l is the pattern and x the input. A new Regex with no options is built on every
            // call, so an invalid pattern throws from the constructor. The match is unanchored, so
            // a partial match counts.
            bool z = false;

            Regex k = new Regex(l);

            Match m = k.Match(x);
            if (m.Success)
            {
                z = true;
            }

            return z;
        }

        //-------------------------------------------------

        public static bool DebugEnabled = false;
        /// <summary>
        /// Does nothing unless the static DebugEnabled flag is set. Then it tries to append the
        /// ASCII text plus a newline to "\\debug.txt" at the root of the current drive; every
        /// error, whether opening, writing or closing, is swallowed.
        /// </summary>
        public static void WriteDebugLog(string l)
        {
            if (MirorelHelpers.DebugEnabled == false)
            {
                return;
            }

            byte[] p = StringUtilities.GetAsciiBytes(l + "\n");
            ByteStream2 u = null;

            try
            {
                u = (ByteStream2)(Stream)new FileStream("\\debug.txt", FileMode.Append, FileAccess.Write);
                u.Write(p, 0, p.Length);
            }
            catch (System.Exception) { }
            finally
            {
                if (u != null)
                {
                    try { u.Close(); }
                    catch (System.Exception) { }
                }
            }
        }

        //-------------------------------------------------

        public static string StripSchemePrefix(string l)
        {
            string x = l;
            int z = l.IndexOf(':');

            if (z > -1)
            {
                x = l.Substring(z + 1);
            }

            return x;
        }

        //-------------------------------------------------

        public static bool ParseCallArguments(string l, DataRecord x)
        {
            // Parses an argument list between the first '(' and the last ')' into x. Returns true
            // only when that span holds at least one char, so "run()" returns false.
            bool ff = false;
            if (l == null)
            {
                return false;
            }

            int i = l.IndexOf('(');
            int y = l.LastIndexOf(')');
            if (i != -1 && y != -1 && (y > (i + 1)))
            {
                ff = true;
                l = l.Substring(i + 1, y - i - 1);

                StringBuilder k = new StringBuilder();
                bool a = false;
                char q = '\'';
                // Quotes group text and are removed. Unquoted spaces and tabs are dropped; quoted
                // ones are kept.
                for (y = 0; y < l.Length; y++)
                {
                    char j = l[y];

                    if (a)
                    {
                        if (j == q)
                        {
                            a = false;
                            continue;
                        }
                        k.Append(j);
                    }
                    else
                    {
                        if (j == '\'' || j == '"')
                        {
                            q = j;
                            a = true;
                            continue;
                        }
                        else if (j != ' ' && j != '\t')
                        {
                            k.Append(j);
                        }
                    }
                }

                // NOW process the string
                string b = k.ToString();
                string[] s = null;

                // Splitting happens after the quotes are removed, so a comma inside quotes also
                // separates arguments.
                if (b.IndexOf(',') > -1)
                {
                    s = StringUtil.Split(b, true, ',');
                }
                else
                {
                    s = new string[] { b };
                }

                for (int m = 0; m < s.Length; m++)
                {
                    i = s[m].IndexOf('=');
                    if (i != -1)
                    {
                        // Names are lowercased and values kept raw; an argument without '=' is
                        // stored under "_defaultVALUE". "run(Name='a b', 5)" gives "name" = "a b"
                        // and "_defaultVALUE" = "5".
                        x.SetValue(s[m].Substring(0, i).ToLower(), s[m].Substring(i + 1));
                    }
                    else
                    {
                        x.SetValue("_defaultVALUE", s[m]);
                    }
                }
            }

            return ff;
        }

        //-------------------------------------------------

        public static void WriteItemMetadata(string l, RequestContext3 x, bool z)
        {
            // Builds one metadata row for a script file and pushes it into x. Any failure while
            // loading the script or setting fields skips the row silently.
            string y = l;
            RequestContext m = ((CallFacade)x).GetContext();

            // p selects phone info links. It is set when ContentTypeHeader is "phone" or the user
            // agent looks mobile; errors leave it false.
            bool p = false;

            try
            {
                string k = m.responseState.ContentTypeHeader;
                if (!MirorelHelpers.IsEmpty(k))
                {
                    p = k.Equals("phone");
                }

                if (!p)
                {
                    p = MirorelHelpers.IsMobileAgent(m.GetRequestRecord().GetValue("data:useragent"));
                }
            }
            catch (System.Exception) { }

            string w = m.responseState.Locale;
            string j = MirorelHelpers.GetRequestUrl();
            // The trailing slash is removed so the "/" appended later gives a single separator.
            if (j.EndsWith("/"))
            {
                j = j.Substring(0, j.Length - 1);
            }

            try
            {
                CommandDetector o = new CommandDetector(y);
                ScriptCompiler a = new ScriptCompiler(y);

                // The script must be loaded before its info is read; null info produces no row.
                a.LoadFile();
                OperationInfo k = a.rootElement.GetInfo();
                if (k != null)
                {
                    string cc = null;
                    bool c = false;

                    for (int i = 0; i < k.Inputs.Size(); i++)
                    {
                        QueryOptions d = (QueryOptions)k.Inputs.Get(i);

                        // c becomes true when any input alias ends with '*' or '#' or is distinct;
                        // rss:link then points to the info page.
                        if (d.Alias.EndsWith("*") || d.Alias.EndsWith("#") || d.IsDistinct)
                        {
                            c = true;
                            break;
                        }
                    }

                    // URL choice: an explicit Link uses the info's Url. A path containing the
                    // Locale (case-insensitive) uses the request base URL plus the path after the
                    // Locale's length, with forward slashes. Otherwise the URL is "".
                    if (!MirorelHelpers.IsEmpty(k.Link))
                    {
                        cc = k.Url;
                    }
                    else if (y.ToLower().IndexOf(w.ToLower()) != -1)
                    {
                        cc = j + "/" + y.Substring(w.Length).Replace('\\', '/');
                    }
                    else
                    {
                        cc = "";
                    }

                    x.SetField("title", k.Title);
                    x.SetField("rss:title", k.Title);
                    x.SetField("description", k.GetDescription());
                    x.SetField("methods", k.Methods);
                    x.SetField("properties", k.Properties);

                    if (z)
                    {
                        x.SetField("infoxml", k.BuildInfoXml());
                    }

                    x.SetField("url", cc);
                    // The last-modified time goes through FormatTimestamp, and a null result
                    // becomes "".
                    x.SetField("mdate", MirorelHelpers.FormatTimestamp(o.GetLastModified()) == null ? "" : MirorelHelpers.FormatTimestamp(o.GetLastModified()));
                    // The info URL adds "?@phoneinfo" for phones and "?@infoxml" otherwise.
                    x.SetField("infourl", cc + "?@" + (p ? "phoneinfo" : "infoxml"));
                    x.SetField("filename", MirorelHelpers.GetFileName(y));

                    // rss:title is set again: to the title when it is non-empty, otherwise to the
                    // name from CommandDetector.
                    if (!k.Title.Equals(""))
                    {
                        x.SetField("rss:title", k.Title);
                    }
                    else
                    {
                        x.SetField("rss:title", o.GetName());
                    }

                    if (c)
                    {
                        x.SetField("rss:link", cc + "?@" + (p ? "phoneinfo" : "infoxml"));
                    }
                    else
                    {
                        x.SetField("rss:link", cc);
                    }

                    // PushResults emits the fields set above as one result.
                    x.PushResults();
                }
            }
            catch (System.Exception) { }
        }

        //-------------------------------------------------------

        public static void ApplyPostData(RequestContext l, DataRecord x, string z, bool ae)
        {
            // A null or empty body does nothing. The body is parsed as JSON when ae is true,
            // otherwise as an RSS item. Parse errors are logged as "InvalidPOSTData" warnings and
            // the mapping step still runs.
            if (z != null && !z.Equals(""))
            {
                try
                {
                    if (ae)
                    {
                        JsonFeedParser f = new JsonFeedParser();
                        // with content-length
                        f.ParseJson(x, z, l.GetRequestRecord(), x.GetStrictFlag());
                    }
                    else
                    {
                        RssFeedReader m = new RssFeedReader();
                        m.ParseItem(x, z);
                    }
                }
                catch (MirorelException e)
                {
                    l.Logger.Warn("InvalidPOSTData", e);
                }

                try
                {
                    // map OData params now
                    ObjectList3 k = x.FindNames("*");
                    for (int i = 0; i < k.Size(); ++i)
                    {
                        string key = (string)k.Get(i);
                        string name = key;
                        string prefix = "";
                        // The prefix is split at the first ':'; y > 0 means a name like ":x" has
                        // no prefix.
                        int y = key.IndexOf(":");
                        if (y > 0)
                        {
                            name = key.Substring(y + 1);
                            prefix = key.Substring(0, y);
                        }

                        // map only default prefixes
                        string ns = (string)x.GetNamespaces().Lookup(prefix);
                        // Values move from a prefixed name to the bare name when the prefix maps
                        // to either OData data namespace, or when it is literally "d" or "data"
                        // even without a mapping, so "d:Title" becomes "Title".
                        if (ns != null && ns.Equals("http://schemas.microsoft.com/ado/2007/08/dataservices"))
                        {
                            ObjectList3 val = x.GetValues(key, false);
                            x.Remove(key);
                            x.SetValue(name, val);
                            continue;
                        }
                        // odata v4
                        if (ns != null && ns.Equals("http://docs.oasis-open.org/odata/ns/data"))
                        {
                            ObjectList3 val = x.GetValues(key, false);
                            x.Remove(key);
                            x.SetValue(name, val);
                            continue;
                        }
                        if (prefix.Equals("d") || prefix.Equals("data"))
                        {
                            ObjectList3 val = x.GetValues(key, false);
                            x.Remove(key);
                            x.SetValue(name, val);
                        }
                    }
                }
                catch (MirorelException ex)
                {
                    l.Logger.Warn("FailedToMapOdataProperties", ex);
                }
            }
        }

        //-------------------------------------------------------

        public static bool ContainsText(string l, string x)
        {
            // Delegates to WildcardMatcher.Match with l as the text and x as the pattern, the same
            // order FilterMatchingItems uses.
            return WildcardMatcher.Match(l, x);
        }

        //-------------------------------------------------------

        public static bool ContainsIgnoreCase(string l, string x)
        {
            // Both arguments are lowercased before matching; a null argument throws.
            return WildcardMatcher.Match(l.ToLower(), x.ToLower());
        }

        //-------------------------------------------------------

        public static bool IsDisabled()
        {
            // Always returns false.
            return false;
        }

        //-------------------------------------------------------

        public static void EnsureGaeCompatible(RequestContext3 l, string[] x)
        {
            // Throws on the first proxy or cache option that has a value, then on the first name
            // from x that has one. The message names the option, and the error code is empty.
            String[] allProxies = new String[] { "cachefile", "proxy_server", "proxy_user", "proxy_password", "proxy_port" };
            for (int i = 0; i < allProxies.Length; ++i)
            {
                String val = l.GetValue(allProxies[i]);
                if (val != null && !val.Equals(""))
                {
                    throw new MirorelException("", ((String)allProxies[i]) + " doesn't support in GAE platform.");
                }
            }

            if (x != null)
            {
                for (int i = 0; i < x.Length; ++i)
                {
                    String val = l.GetValue(x[i]);
                    if (val != null && !val.Equals(""))
                    {
                        throw new MirorelException("", ((String)x[i]) + " doesn't support in GAE platform.");
                    }
                }
            }
        }

        //-------------------------------------------------------

        public static bool IsMobileAgent(string l)
        {
            // Empty or null agents are not mobile.
            if (MirorelHelpers.IsEmpty(l))
            {
                return false;
            }

            // The regexes are built on first use and cached in static fields, so the
            // RegexOptions.Compiled cost is paid once.
            if (MirorelHelpers.mobileAgentRegex == null)
            {
                MirorelHelpers.mobileAgentRegex = new Regex(MirorelHelpers.MobileAgentPattern,
                    RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
            }

            // Checks user agent string against a regular expression 
            // of known mobile platforms.
            if (MirorelHelpers.mobileAgentRegex.IsMatch(l))
            {
                return true;
            }

            // Checks against a regular expression of common mobile user 
            // agent markers missed by the first regular expression. 
            if (l.Length > 6)
            {
                if (MirorelHelpers.mobileVendorRegex == null)
                {
                    MirorelHelpers.mobileVendorRegex = new Regex(MirorelHelpers.MobileVendorPattern,
                        RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);
                }

                // Only the first six characters are tested, so a vendor token must appear within
                // them to match.
                l = l.Substring(0, 6);
                if (MirorelHelpers.mobileVendorRegex.IsMatch(l))
                {
                    return true;
                }
            }

            return false;
        }

        //-------------------------------------------------------

        public static string GetNamespaceName(object l)
        {
            // Returns the namespace of the runtime type; a null argument throws.
            return l.GetType().Namespace;
        }

        //-------------------------------------------------------

        public static IReadable GetBasicResult(PropertyMap l)
        {
            // Delegates to AsReadable on the map.
            return l.AsReadable();
        }

        //-------------------------------------------------------    

        public static IReadable GetKeyedResult<g, D>(KeyValueMap<g, D> l)
        {
            // Generic counterpart of GetBasicResult; delegates to AsReadable.
            return l.AsReadable();
        }

        //-------------------------------------------------------

        public static System.Data.Common.DbConnection OpenDatabaseConnection()
        {
            // After the first MirorelException the flag latches, and later calls return null
            // without trying again. Nothing in this class resets it, and that first exception is
            // rethrown to its caller.
            if (MirorelHelpers.databaseUnavailable == true)
            {
                return null;
            }

            try
            {
                return MirorelHelpers.OpenConnection(MirorelHelpers.DefaultDatabaseName);
            }
            catch (MirorelException)
            {
                MirorelHelpers.databaseUnavailable = true;
                throw;
            }
        }

        //-------------------------------------------------------

        internal static ObjectList3 EmptyItemList = new ObjectList3();

        //-------------------------------------------------------

        private static System.Data.Common.DbConnection OpenConnection(string l)
        {
            // Any exception raised inside the try is rewrapped as a MirorelException with code
            // "DatabaseConnection", which OpenDatabaseConnection treats as the signal to stop
            // retrying.
            try
            {
                return null;
            }
            catch (System.Exception x)
            {
                throw new MirorelException("DatabaseConnection", (MailException.GetMessage(x)));
            }
        }

        //-------------------------------------------------------

        public static string ExecuteDatabaseScript(RequestContext l, string x)
        {
            // Runs only with a configured DefaultRole and a non-empty script. It sends a
            // type=database item carrying the script through a child context (cloned response
            // state, Accept cleared) and returns the first result's "data"; otherwise it returns
            // null.
            if (!StringUtil.IsNullOrEmpty(ServiceHost.DefaultRole) && !StringUtil.IsNullOrEmpty(x))
            {
                RequestContext j = l.NewChildContext(l.GetEventTarget(), l.InputStream, l.OutputStream);
                j.responseState = ServiceRequest.Clone(l.responseState);
                j.responseState.Accept = null;

                CallFacade k = new CallFacade(j);
                DataRow2 z = ((RequestContext3)k).CreateItem();
                z.SetAttributeValue("type", "database");
                z.SetAttributeValue("script", x);

                DataRow2[] i = ((RequestContext3)k).QueryItems(ServiceHost.DefaultRole, z);
                if (i != null && i.Length != 0 && i[0] != null)
                {
                    return i[0].GetValue("data");
                }
            }

            return null;
        }

        //-------------------------------------------------

        public static bool ApplyCorsHeaders(ResponseContext l, DataRow2 x, CallFacade z, int[] ae)
        {
            // ae is an out status slot and must have at least one element: 0 for no error, 403 for
            // a rejected origin, 405 for a rejected method. The method returns true only for a
            // handled preflight.
            ae[0] = 0;

            // With CORS disabled, no headers are added.
            if (!StringUtil.IsTrue(x.GetValue("EnableCORS"), false))
            {
                return false;
            }

            IStringAccessor k = ContextProvider.GetDefaultContext().GetSource();
            // j is treated as the request's HTTP method in the messages and OPTIONS checks below;
            // y is the Origin header.
            String j = k.GetHeader();
            String y = k.Format("Origin");
            String c = x.GetValue("CORSAllowOrigin");
            String s = x.GetValue("CORSAllowMethods");
            String l1 = null;
            String f = null;
            bool s2 = StringUtil.IsTrue(x.GetValue("CORSAllowAllDomains"), false);

            // Origin checks run only when an Origin header is present. Without one, no
            // Allow-Origin is written, but the credentials and preflight steps still run.
            if (!StringUtil.IsNullOrEmpty(y))
            {
                // Allow-all echoes the caller's origin rather than "*".
                if (s2)
                {
                    f = y;
                }
                else if (StringUtil.IsNullOrEmpty(c))
                {
                    ae[0] = 403;
                    l1 =
                        "CORS Error: The 'Access-Control-Allow-Origin' is empty. Please check your CORS settings";
                }
                else if (c.Equals("*"))
                {
                    f = c;
                }
                else
                {
                    // The configured list is compared case-insensitively, and a matching origin is
                    // echoed back.
                    String[] cc = StringUtil.SplitTrimmed(c, true, ',', false, true);
                    for (int q = 0; cc != null && q < cc.Length; ++q)
                    {
                        if (StringUtil.EqualsIgnoreCase(y, cc[q]))
                        {
                            f = y;
                            break;
                        }
                    }

                    if (f == null)
                    {
                        ae[0] = 403;
                        l1 =
                            "CORS Error: 403 Forbidden. The 'Access-Control-Allow-Origin' does not contain the origin '" +
                            y + "'. Please check your CORS settings";
                    }
                }

                // Origin failures are logged and then thrown; ae[0] already holds the status for
                // the caller's handler.
                if (!StringUtil.IsNullOrEmpty(l1))
                {
                    ((LogService)z.GetContextValue("log.service")).LogMessage(l1);
                    throw new MirorelException("CORS Error", l1);
                }
                else if (!StringUtil.IsNullOrEmpty(s) && !s.Contains(j))
                {
                    // The method check is a case-sensitive substring test on the configured list,
                    // so "GET, POST" admits "POST" but not "post".
                    ae[0] = 405;
                    l1 = "CORS Error: The HTTP method '" + j +
                         "' is not allowed. The 'Access-Control-Allow-Methods' does not contain the method '" + j +
                         "'. Please check your CORS settings";
                    ((LogService)z.GetContextValue("log.service")).LogMessage(l1);
                    throw new MirorelException("CORS Error", l1);
                }
            }

            // Response headers are written as attributes of item "" of the response context.
            DataRow2 i = l.GetItem("");
            String b2 = x.GetValue("CORSAllowCredentials");
            if (!StringUtil.IsNullOrEmpty(f))
            {
                i.SetAttributeValue("Access-Control-Allow-Origin", f);
            }

            if (StringHelper.EqualsIgnoreCase(b2, "true"))
            {
                i.SetAttributeValue("Access-Control-Allow-Credentials", "true");
            }

            // Non-OPTIONS requests stop here and return false, so only preflight responses get the
            // methods, headers and max-age.
            if (!StringUtil.EqualsIgnoreCase(j, "options"))
            {
                return false;
            }

            // deal with pre-flight request CORS
            if (!StringUtil.IsNullOrEmpty(x.GetValue("CORSAllowMethods")))
            {
                i.SetAttributeValue("Access-Control-Allow-Methods", x.GetValue("CORSAllowMethods"));
            }

            String o = k.Format("Access-Control-Request-Headers");
            String c2 = x.GetValue("CORSAllowHeaders");
            // "*" echoes the requested headers. Otherwise CheckAllowedHeaders only logs a warning
            // on a mismatch, and the configured list is sent anyway.
            if (!StringUtil.IsNullOrEmpty(c2) && c2.Equals("*") && o != null)
            {
                i.SetAttributeValue("Access-Control-Allow-Headers", o);
            }
            else
            {
                MirorelHelpers.CheckAllowedHeaders((RequestContext3)z, o, c2);
                i.SetAttributeValue("Access-Control-Allow-Headers", c2);
            }

            if (!StringUtil.IsNullOrEmpty(x.GetValue("CORSMaxAge")))
            {
                i.SetAttributeValue("Access-Control-Max-Age", x.GetValue("CORSMaxAge"));
                // Vary: Origin is set only together with a max age.
                i.SetAttributeValue("Vary", "Origin");
            }

            DataRow2 h = l.GetItem("_context");
            if (StringUtil.EqualsIgnoreCase(j, "options"))
            {
                // The preflight is marked for raw output and reported as handled by returning
                // true.
                h.SetAttributeValue("settings:outputFormat", "raw_response_bytes");
                return true;
            }

            return false;
        }

        //--------------------------------------------------

        private static void CheckAllowedHeaders(RequestContext3 l, string x, string z)
        {
            // Compares case-insensitively through lower-cased keys. It logs a warning for the
            // first requested header that is not allowed and stops, and throws nothing. Allowed
            // "Content-Type" with requested "content-type, X-Token" warns about X-Token, and a
            // missing list on either side skips the check.
            KeyValueMap<string, string> y = new KeyValueMap<string, string>();
            string[] k = StringUtil.SplitText(x, true, ",");
            string[] i = StringUtil.SplitText(z, true, ",");

            if (i != null && k != null)
            {
                foreach (string m in i)
                {
                    y.Add(m.ToLower(), m);
                }

                foreach (string b in k)
                {
                    if (!y.ContainsKey(b.ToLower()))
                    {
                        string c =
                            "The header '" + b + "' is not allowed. The 'Access-Control-Allow-Headers' list does not contain the header '" +
                            b + "'. Please check your CORS settings";
                        ((LogService)l.GetContextValue("log.service")).Write("warning", c);
                        break;
                    }
                }
            }
        }

        //--------------------------------------------------

        public static void RemoveServerHeaders(DataRecord l)
        {
            if (l != null)
            {
                // Removes entries matching the "server:*" pattern; a null record is ignored.
                l.Remove("server:*");
            }
        }

        //--------------------------------------------------

        public static int ParseSslProtocols(string l)
        {
            // -1 means no usable value. A numeric string is parsed directly. Otherwise each known
            // protocol name ORs in its fixed flag and unknown names are ignored: "tls1.2, tls1.3"
            // gives 3072 | 12288 = 15360, and "foo" gives -1.
            int x = -1;
            if (!StringUtil.IsNullOrEmpty(l))
            {
                if (StringUtil.IsNumeric(l))
                {
                    try
                    {
                        // A parse failure leaves the result at -1.
                        x = StringUtil.ParseInt(l, -1);
                    }
                    catch (System.Exception)
                    {
                        // ignore, we have a validation error.
                    }
                }
                else
                {
                    int z = 0;
                    foreach (string m in StringUtil.SplitAny(l, true, new char[] { ',', ';', ' ', '\t', '\n' }, false, true))
                    {
                        string i = StringUtil.ToLower(m);
                        if (i.Equals("sslv2") || i.Equals("ssl2"))
                        {
                            z |= 12;
                        }
                        else if (i.Equals("sslv3") || i.Equals("ssl3"))
                        {
                            z |= 48;
                        }
                        else if (i.Equals("tlsv1.0") || i.Equals("tls1.0") || i.Equals("tls1") ||
                                 i.Equals("tlsv1"))
                        {
                            z |= 192;
                        }
                        else if (i.Equals("tlsv1.1") || i.Equals("tls1.1"))
                        {
                            z |= 768;
                        }
                        else if (i.Equals("tlsv1.2") || i.Equals("tls1.2"))
                        {
                            z |= 3072;
                        }
                        else if (i.Equals("tlsv1.3") || i.Equals("tls1.3"))
                        {
                            z |= 12288;
                        }
                    }

                    if (z != 0)
                    {
                        x = z;
                    }
                }
            }

            return x;
        }

        //--------------------------------------------------

        private static bool databaseUnavailable = false;
        /// <summary>
        /// Built lazily by IsMobileAgent and shared by all callers, like the vendor regex below.
        /// </summary>
        private static Regex mobileAgentRegex = null;
        private static Regex mobileVendorRegex = null;

        /// <summary>
        /// Parser states used by ParseMirorelNameCore.
        /// </summary>
        internal static int StateFragment = 2;
        internal static int StateScheme = 1;
        internal static int StateAt = 3;
        internal static int StateStart = 0;
        /// <summary>
        /// Kind selectors passed to FormatOperationName by ToOperationName and ToServiceKey.
        /// </summary>
        internal static int OpsNameKind = 0;
        internal static int ServiceNameKind = 1;
        internal static PropertyMap DefaultItemStore = new PropertyMap();

        //-------------------------------------------------
    }
    //-------------------------------------------------
}

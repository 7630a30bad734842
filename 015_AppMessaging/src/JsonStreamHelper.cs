/*
 * Shared helpers for the JSON streams: stored-error handling, tests for array entries on the
 * reader's name stack, and path conversion. User paths in slash, dot or backslash form, or
 * $-rooted JSONPath, are turned into the canonical /json/... form used as lookup keys in the
 * repeat, wildcard and column maps. Column maps are rebuilt with normalized keys so that lookups
 * by currentPath match.
 */
namespace App.Messaging {
    using System;

    internal class JsonStreamHelper
    {
        protected internal string charset = "utf-8";
        protected internal bool lowerCaseColumnNames = true;
        /// <summary>
        /// Handler errors are kept here. ThrowIfError does not clear this field, so once it is set,
        /// every later ThrowIfError throws again.
        /// </summary>
        public System.Exception LastError;

        public void SetCharset(string charset)
        {
            this.charset = charset;
        }

        /// <summary>
        /// A MirorelException is rethrown as it is; any other error is wrapped together with its
        /// message.
        /// </summary>
        public void ThrowIfError()
        {
            if (this.LastError != null)
            {
                if (this.LastError is MirorelException)
                {
                    throw (MirorelException)this.LastError;
                }
                throw new MirorelException("JSON parsing error.", StringUtil.GetExceptionMessage(this.LastError));
            }
        }

        /// <summary>
        /// True when the name-stack entry just below depth is [, meaning the element at depth is an
        /// array item; a depth below 1 has no such entry.
        /// </summary>
        public static bool IsInArray(JsonReader reader, int depth)
        {
            if (depth < 1)
            {
                return false;
            }
            if (reader.GetNameAt(depth - 1).Equals("["))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The same test one level further down, using the entry two below depth; a depth below 2
        /// gives false.
        /// </summary>
        public static bool IsInParentArray(JsonReader reader, int depth)
        {
            if (depth < 2)
            {
                return false;
            }
            if (reader.GetNameAt(depth - 2).Equals("["))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Examples: items.name becomes /json/items/name, and $.store.book becomes
        /// /json/store/book. A path that already starts with /json/ or /json[ keeps its root, and
        /// one trailing slash is removed.
        /// </summary>
        public static string NormalizePath(string path)
        {
            if (path == null)
            {
                return "";
            }
            TextBuilder result = new TextBuilder(1024);
            TextBuilder segment = new TextBuilder(1024);
            if (path.Length <= 0)
            {
                return "";
            }
            try
            {
                // The conversion changes only $-rooted paths; if it throws, the original text is
                // normalized as it is.
                path = JsonStreamHelper.ConvertJsonPath(path, true);
            }
            catch (System.Exception)
            {
            }
            bool inBracket = false;
            for (int index = 0; index < path.Length; index++)
            {
                if (path[index] == '[')
                {
                    // A [ that follows a name, as in a[0], is copied literally; one at the start
                    // or after a slash opens a bracketed segment.
                    if (index > 0 && path[index - 1] != '/')
                    {
                        result.Append(path[index]);
                    }
                    else
                    {
                        inBracket = true;
                        segment.SetLength(0);
                    }
                }
                else if (path[index] == ']')
                {
                    if (!inBracket)
                    {
                        result.Append(path[index]);
                    }
                    else
                    {
                        inBracket = false;
                        // Closing a bracketed segment: quoted content or a non-numeric name
                        // becomes a plain segment, while a number or i keeps its brackets. So /[2]
                        // stays /[2] and /['x'] becomes /x.
                        if (path[index - 1] == '\'')
                        {
                            result.Append(segment.ToString());
                        }
                        else if (StringUtil.IsNumeric(segment.ToString()) || segment.ToString().ToLower().Equals("i"))
                        {
                            result.Append("[").Append(segment.ToString()).Append("]");
                        }
                        else
                        {
                            result.Append(segment.ToString());
                        }
                        segment.SetLength(0);
                    }
                }
                else if (inBracket)
                {
                    // Quotes directly after [ or directly before ] are dropped; any other
                    // character is kept.
                    if (path[index] != '\'' || (path[index - 1] != '[' && path[index + 1] != ']'))
                    {
                        segment.Append(path[index]);
                    }
                }
                else if (path[index] == '\\' || path[index] == '.')
                {
                    result.Append("/");
                }
                else if (index <= 0 || path[index] != '/' || path[index - 1] != '/')
                {
                    result.Append(path[index]);
                }
            }
            path = result.ToString();
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            // The check ignores case, so /JSON/x and /json keep their root; anything else gets
            // /json in front.
            if (!(path.ToLower() + "/").StartsWith("/json/") && !path.ToLower().StartsWith("/json["))
            {
                path = "/json" + path;
            }
            if (path.EndsWith("/"))
            {
                path = StringHelper.Substring(path, 0, path.Length - 1);
            }
            result.SetLength(0);
            segment.SetLength(0);
            return path;
        }

        public PropertyMap NormalizeColumnMap(PropertyMap map)
        {
            return this.NormalizeColumnMap(map, this.lowerCaseColumnNames);
        }

        public PropertyMap NormalizeColumnMap(PropertyMap map, bool lowerCase)
        {
            if (map == null)
            {
                return new PropertyMap(1);
            }
            // The capacity is the first listed prime above twice the entry count; for example, 10
            // entries give 23. From 201 entries on, it stays at twice the count.
            int capacity = map.Size() * 2;
            for (int index = 0; index < JsonStreamHelper.Primes.Length; index++)
            {
                if (JsonStreamHelper.Primes[index] > capacity)
                {
                    capacity = JsonStreamHelper.Primes[index];
                    break;
                }
            }
            PropertyMap result = new PropertyMap(capacity);
            IReadable keys = map.GetKeys();
            while (keys.HasValue())
            {
                string key = (string)keys.GetValueObject();
                string column = (string)map.Get(key);
                string path = JsonStreamHelper.NormalizePath(key);
                result.Put(path, lowerCase ? column.ToLower() : column);
            }
            return result;
        }

        public static string ConvertJsonPath(string path)
        {
            return JsonStreamHelper.ConvertJsonPath(path, false);
        }

        /// <summary>
        /// Only a path starting with $ is converted; other text is returned unchanged. For example,
        /// $.a[0] gives /a[0]. $['a']['b'] gives /a/b when keepQuotedBrackets is false and /[a]/[b]
        /// when it is true.
        /// </summary>
        public static string ConvertJsonPath(string path, bool keepQuotedBrackets)
        {
            if (path.IndexOf('$') == 0)
            {
                path = StringHelper.Substring(path, 1);
                TextBuilder builder = new TextBuilder("/");
                bool inBracket = false;
                char previous = '/';
                for (int index = 0; index < path.Length; index++)
                {
                    if (path[index] == '.')
                    {
                        // A dot inside brackets is kept as text; elsewhere it becomes a single
                        // slash and is never doubled.
                        if (inBracket)
                        {
                            builder.Append(".");
                        }
                        else if (builder[builder.Length - 1] != '/')
                        {
                            builder.Append("/");
                        }
                    }
                    else if (path[index] == '[')
                    {
                        if (path[index + 1] != '\'')
                        {
                            builder.Append("[");
                            inBracket = true;
                        }
                        else if (keepQuotedBrackets)
                        {
                            if (index > 1 && path[index - 1] == ']')
                            {
                                builder.Append("/");
                            }
                            builder.Append("[");
                            inBracket = true;
                        }
                        else if (builder[builder.Length - 1] != '/')
                        {
                            builder.Append("/");
                        }
                    }
                    else if (path[index] != '\'')
                    {
                        if (path[index] == ']')
                        {
                            if (previous != '\'' || keepQuotedBrackets)
                            {
                                builder.Append(']');
                            }
                            inBracket = false;
                        }
                        else
                        {
                            builder.Append(path[index]);
                        }
                    }
                    previous = path[index];
                }
                return builder.ToString();
            }
            return path;
        }

        /// <summary>
        /// Removes one pair of enclosing double quotes, so "abc" becomes abc; text that does not
        /// both start and end with a quote is returned unchanged.
        /// </summary>
        public static string SetColumnPrefix(string value)
        {
            if (!StringUtil.IsNullOrEmpty(value) && value[0] == '"')
            {
                int last = value.Length - 1;
                if (value[last] == '"')
                {
                    return StringHelper.Substring(value, 1, last);
                }
            }
            return value;
        }

        /// <summary>
        /// Ascending primes searched by NormalizeColumnMap to size the rebuilt map.
        /// </summary>
        internal static int[] Primes = new int[]
        {
            11,
            23,
            31,
            43,
            61,
            83,
            101,
            127,
            149,
            163,
            181,
            211,
            233,
            251,
            271,
            293,
            313,
            347,
            373,
            401
        };
    }
}

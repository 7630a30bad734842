/*
 * Streams data records to the response as one JSON object whose "items" array holds one object per
 * record, with error objects allowed in the same array. End must run first to read flags, name the
 * download and open the object. Then Handle runs once per record, or Apply once per error, and
 * Begin runs last to close the object. All text is staged in the shared Buffer, and Flush sends it
 * as UTF-8 and empties it. The "addparen" trace flag wraps the whole object in parentheses.
 */
using System;

namespace App.Messaging
{
    internal class JsonWriter2 : IExtendedEventTarget, IEventTarget
    {
        public const string JsonContentType = "application/json;charset=utf-8";

        /// <summary>
        /// Set by End from the "ex_non_rss" trace flag; when true, WriteRecord drops keys whose
        /// parsed token is "rss".
        /// </summary>
        private bool excludeNonRss;
        private ObjectList3 keys;

        /// <summary>
        /// Writes a record's members without the surrounding braces. A non-empty
        /// "_directquerycolumns" value, split on spaces, supplies the keys, and every one of them
        /// is written. Otherwise the record's own attribute names are used and filtered one by one.
        /// Keys are sorted first, so members come out in key order rather than record order.
        /// </summary>
        private void WriteRecord(DataRecord e)
        {
            bool g = false;
            if (!StringUtil.IsNullOrEmpty(e.Get("_directquerycolumns")))
            {
                this.keys = new ObjectList3(StringUtil.ToItemList2(StringUtil.Split(e.Get("_directquerycolumns"), " ")));
                g = true;
            }
            else
            {
                this.keys = e.ListAttrs(null, false);
            }
            if (this.keys.Size() > 0)
            {
                this.keys.Sort();
            }
            bool first = true;
            for (int i = 0; i < this.keys.Size(); i++)
            {
                string k = (string)this.keys.Get(i);
                ConnectionOptions l = MirorelHelpers.ParseMirorelName(k);
                // When the keys come from the record's attributes, any key that ParseMirorelName
                // can't parse is skipped.
                if (!(g || (l != null && (l.Token == null || !l.Token.Equals("rss") || !this.excludeNonRss))))
                {
                    continue;
                }
                // Tracking first instead of i keeps the commas correct when leading keys were
                // skipped.
                if (!first)
                {
                    this.Buffer.Append(",");
                }
                first = false;
                this.Buffer.Append("\"" + this.EscapeJson(k) + "\":");
                ObjectList3 p = e.GetAttrValues(k, true);
                // Null gives JSON null, exactly one value gives a string, and any other count,
                // zero included, gives an array: values "a" and "b" give "k":["a","b"].
                if (p == null)
                {
                    this.Buffer.Append("null");
                }
                else if (p.Size() == 1)
                {
                    this.Buffer.Append("\"" + this.EscapeJson((string)p.Get(0)) + "\"");
                }
                else
                {
                    this.Buffer.Append("[");
                    for (int r = 0; r < p.Size(); r++)
                    {
                        if (r != 0)
                        {
                            this.Buffer.Append(",");
                        }
                        this.Buffer.Append("\"" + this.EscapeJson((string)p.Get(r)) + "\"");
                    }
                    this.Buffer.Append("]");
                }
            }
        }

        /// <summary>
        /// The separator is empty only before the first record and a comma plus newline after it.
        /// Each object is flushed at once, together with any opening text End left in the buffer.
        /// </summary>
        public virtual void Handle(RequestContext e, DataRecord g)
        {
            this.Buffer.Append(this.separator + "{");
            this.WriteRecord(g);
            this.Buffer.Append("}");
            this.separator = ",\n";
            this.Flush(e);
        }

        /// <summary>
        /// Closes the array and the object, adding the ")" that matches End's "(" when "addparen"
        /// is set, then flushes the tail.
        /// </summary>
        public virtual void Begin(RequestContext e)
        {
            if (MirorelHelpers.TraceContains("addparen", e.responseState))
            {
                this.Buffer.Append("]})");
            }
            else
            {
                this.Buffer.Append("]}");
            }
            this.Flush(e);
        }

        /// <summary>
        /// Without an output stream the text is discarded, since the buffer is emptied either way.
        /// If encoding or writing throws, the buffer is kept and the cause's message is rethrown
        /// inside a MirorelException.
        /// </summary>
        protected internal void Flush(RequestContext e)
        {
            try
            {
                byte[] g = StringUtilities.GetUtf8Bytes(this.Buffer.ToString());
                if (e.OutputStream != null)
                {
                    e.OutputStream.WriteBytes(g);
                    e.OutputStream.Flush();
                }
                this.Buffer.SetLength(0);
            }
            catch (Exception i)
            {
                throw new MirorelException("mirorel:json_repsonse", "Unable to write JSON to the response." + "The write failed because of the following error." + MailException.GetMessage(i));
            }
        }

        /// <summary>
        /// The error code, its message and, when non-empty, its full message go into one object.
        /// The current separator is used but not advanced.
        /// </summary>
        public virtual void Apply(RequestContext e, MirorelException g)
        {
            this.Buffer.Append(this.separator + "{");
            this.Buffer.Append("\"" + this.EscapeJson("mirorel:ecode") + "\":\"" + this.EscapeJson(g.GetErrorCode()) + "\",");
            this.Buffer.Append("\"" + this.EscapeJson("mirorel:emessage") + "\":\"" + this.EscapeJson(g.GetMessage()) + "\"");
            if (!MirorelHelpers.IsEmpty(g.GetFullMessage()))
            {
                this.Buffer.Append(",\"" + this.EscapeJson("mirorel:edetails") + "\":\"" + this.EscapeJson(g.GetFullMessage()) + "\"");
            }
            this.Buffer.Append("}");
            this.Flush(e);
        }

        protected internal string EscapeJson(string e)
        {
            if (e != null && e.Length > 0)
            {
                char ch;
                char c = '\u0000';
                TextBuilder builder = new TextBuilder();
                for (int i = 0; i < e.Length; i++)
                {
                    // ch holds the previous character so that "</" can be written as "<\/". It
                    // starts as NUL, so a leading '/' is left as is.
                    ch = c;
                    c = e[i];
                    switch (c)
                    {
                        case '"':
                        case '\\':
                            builder.Append('\\').Append(c);
                            continue;
                        case '/':
                            if (ch == '<')
                            {
                                builder.Append('\\');
                            }
                            builder.Append(c);
                            continue;
                        case '\b':
                            builder.Append("\\b");
                            continue;
                        case '\t':
                            builder.Append("\\t");
                            continue;
                        case '\n':
                            builder.Append("\\n");
                            continue;
                        case '\f':
                            builder.Append("\\f");
                            continue;
                        case '\r':
                            builder.Append("\\r");
                            continue;
                    }
                    if (c < ' ' || (c >= '\u0080' && c < '\u00a0') || (c >= '\u2000' && c < '\u2100'))
                    {
                        string hex = "000" + MirorelHelpers.ToHexString(StringUtilities.FromInt((int)c, 4));
                        builder.Append("\\u" + StringHelper.Substring(hex, hex.Length - 4));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
                return builder.ToString();
            }
            return "";
        }

        /// <summary>
        /// Names the download after the root meta's "rss:title" plus ".json", or a fixed default
        /// name, through a Content-Disposition attribute on the item with the empty key when that
        /// item exists. The opening text is not flushed here.
        /// </summary>
        public virtual void End(RequestContext e)
        {
            if (MirorelHelpers.TraceContains("ex_non_rss", e.responseState))
            {
                this.excludeNonRss = true;
            }
            string g = "melmetro.json";
            string i = e.GetRootMeta().Get("rss:title");
            if (i != null)
            {
                g = i + ".json";
            }
            if (e.GetItemByKey("") != null)
            {
                e.GetItemByKey("").WriteAttr("Content-Disposition", "attachment; filename=" + g);
            }
            if (MirorelHelpers.TraceContains("addparen", e.responseState))
            {
                this.Buffer.Append("({\"items\":[");
            }
            else
            {
                this.Buffer.Append("{\"items\":[");
            }
        }

        private string separator = "";

        protected internal TextBuilder Buffer = new TextBuilder();
    }
}

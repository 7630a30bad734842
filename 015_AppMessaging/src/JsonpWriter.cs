/*
 * Writes records as a JSONP call: a cleaned callback name, then an object whose "data" array holds
 * one array of values per record, followed by "columnnames" and "columntypes" arrays. End finds
 * the operation's columns and opens the call, Handle writes each row in column order, and Begin
 * closes the call. Errors from Apply are wrapped in the same callback. The class reuses the base
 * Buffer, EscapeJson and Flush but not the base record layout.
 */
using System;
using System.Text;

namespace App.Messaging
{
    internal sealed class JsonpWriter : JsonWriter2, IExtendedEventTarget, IEventTarget
    {
        public const string JavaScriptContentType = "application/javascript";

        /// <summary>
        /// When not set beforehand, End takes this from the root meta. Its first link can replace
        /// the column list.
        /// </summary>
        public DataRecord Parameters;
        private OperationInfo operationInfo;
        private bool includeAllColumns;

        /// <summary>
        /// When the columns include "*", each record's attribute names not seen before are
        /// appended. Later rows can therefore be longer than earlier ones, and Begin lists every
        /// name collected. A column the record lacks is written as "", because EscapeJson turns
        /// null into an empty string.
        /// </summary>
        public override void Handle(RequestContext e, DataRecord g)
        {
            if (!isFirstRow)
            {
                Buffer.Append(",");
            }
            Buffer.Append("[");
            if (this.includeAllColumns)
            {
                ObjectList3 i = g.ListAttrs(null, false);
                for (int k = 0; k < i.Size(); k++)
                {
                    if (!this.columnNames.Contains(i.Get(k)))
                    {
                        this.columnNames.Add(i.Get(k));
                    }
                }
            }
            for (int l = 0; l < this.columnNames.Size(); l++)
            {
                if (l > 0)
                {
                    this.Buffer.Append(",");
                }
                this.Buffer.Append("\"");
                this.Buffer.Append(this.EscapeJson(g.Get((string)this.columnNames.Get(l))));
                this.Buffer.Append("\"");
            }
            this.Buffer.Append("]");
            isFirstRow = false;
            this.Flush(e);
        }

        public override void End(RequestContext e)
        {
            if (this.Parameters == null)
            {
                this.Parameters = e.GetRootMeta();
            }
            // The info of the script block on top of the script stack is used first. Only when the
            // stack is empty is the "_opname" parameter looked up among the registered operations.
            if (e.responseState.ScriptStack.Count() > 0)
            {
                ScriptBlock g = (ScriptBlock)e.responseState.ScriptStack.Peek();
                if (g != null)
                {
                    this.operationInfo = g.GetInfo();
                }
            }
            else
            {
                string i = this.Parameters.GetAttr("_opname", false);
                if (i != null)
                {
                    this.operationInfo = (OperationInfo)e.responseState.Operations.Get(i);
                }
            }
            this.LoadColumns();
            this.Buffer.Append(JsonpWriter.CallbackName(e.responseState.Encoding));
            this.Buffer.Append("({\"data\":[");
        }

        /// <summary>
        /// Runs after all rows, so columns added by Handle are included. A column with no entry in
        /// columnTypes gets the type "string".
        /// </summary>
        public override void Begin(RequestContext e)
        {
            this.Buffer.Append("],");
            this.Buffer.Append("\"columnnames\":[");
            for (int o = 0; o < this.columnNames.Size(); o++)
            {
                if (o > 0)
                {
                    this.Buffer.Append(",");
                }
                this.Buffer.Append("\"");
                this.Buffer.Append(this.EscapeJson(this.columnNames.Get(o).ToString()));
                this.Buffer.Append("\"");
            }
            this.Buffer.Append("],\"columntypes\":[");
            for (int g = 0; g < this.columnNames.Size(); g++)
            {
                if (g > 0)
                {
                    this.Buffer.Append(",");
                }
                string i = "string";
                string k = (string)this.columnNames.Get(g);
                if (this.columnTypes.ContainsKey(k))
                {
                    i = (string)this.columnTypes.Get(k);
                }
                this.Buffer.Append("\"");
                this.Buffer.Append(this.EscapeJson(i));
                this.Buffer.Append("\"");
            }
            this.Buffer.Append("]})");
            this.Flush(e);
        }

        /// <summary>
        /// The base error object is written between "callback(" and ")". This class never sets the
        /// base separator, so the object has no leading comma.
        /// </summary>
        public override void Apply(RequestContext e, MirorelException g)
        {
            this.Buffer.Append(JsonpWriter.CallbackName(e.responseState.Encoding));
            this.Buffer.Append("(");
            base.Apply(e, g);
            this.Buffer.Append(")");
            this.Flush(e);
        }

        /// <summary>
        /// Keeps only letters, digits, '_', '$' and '.', so "my-cb(1)" becomes "mycb1". A null name
        /// returns null.
        /// </summary>
        private static string CallbackName(string e)
        {
            if (e == null)
            {
                return null;
            }
            StringBuilder b = new StringBuilder(e.Length);
            foreach (char c in e)
            {
                if (char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.')
                {
                    b.Append(c);
                }
            }
            return b.ToString();
        }

        /// <summary>
        /// Columns come from the operation's Attributes, or from its Outputs when Attributes is
        /// empty. Aliases are lower-cased, and a "*" alias turns on includeAllColumns instead of
        /// adding a column. Without operation info nothing is loaded, the link check below is
        /// skipped too, and every row is written as [].
        /// </summary>
        private void LoadColumns()
        {
            if (this.operationInfo == null)
            {
                return;
            }
            ObjectList3 e = new ObjectList3();
            if (this.operationInfo.Attributes != null && this.operationInfo.Attributes.Size() > 0)
            {
                e = this.operationInfo.Attributes;
            }
            else if (this.operationInfo.Outputs != null)
            {
                e = this.operationInfo.Outputs;
            }
            for (int g = 0; g < e.Size(); g++)
            {
                QueryOptions i = (QueryOptions)e.Get(g);
                string k = i.Alias.ToLower();
                if (k.Equals("*"))
                {
                    this.includeAllColumns = true;
                }
                else
                {
                    this.columnNames.Add(k);
                    if (i.Schema != null && i.Schema.Length > 0)
                    {
                        this.columnTypes.Put(k, i.Schema);
                    }
                }
            }
            // Attributes of the first link that match "prov:*@type" replace the column names.
            // Substring is given 5 and z.Length - 5, the widths of "prov:" and "@type". A type
            // already taken from a schema is kept.
            if (this.Parameters.GetLinks().Size() > 0)
            {
                DataRecord l = (DataRecord)this.Parameters.GetLinks().Get(0);
                ObjectList3 p = l.FindAttrs("prov:*@type");
                if (p.Size() > 0)
                {
                    this.columnNames.Clear();
                    for (int x = 0; x < p.Size(); x++)
                    {
                        string z = (string)p.Get(x);
                        string ae = StringHelper.Substring(z, 5, z.Length - 5);
                        this.columnNames.Add(ae);
                        if (!this.columnTypes.ContainsKey(ae))
                        {
                            this.columnTypes.Put(ae, l.Get(z));
                        }
                    }
                }
            }
        }

        private ObjectList3 columnNames = new ObjectList3();
        private PropertyMap columnTypes = new PropertyMap();
        private bool isFirstRow = true;
    }
}

/*
 * Turns a tree node into a query step whose named parameters are filled in at run time and then
 * handed to a command keyed by a session key. The constructor takes the query text from the shared
 * default options, looks the key up by the node's key text, and builds one tokenizer per setting
 * of the node. SetSession wraps WriteEntries in start, error and end notifications. WriteEntries
 * reads each parameter from the feed context and runs the command. SetContext either writes the
 * query to a formatter or fails the writer with the query text.
 */
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class QueryNode3 : IResultTarget
    {
        internal static ConnectionOptions DefaultContext;
        private TreeNode resource_in;
        private string _format = null;
        protected internal JavaHashtable<string, PathTokenizer> Entries = new JavaHashtable<string, PathTokenizer>();
        /// <summary>
        /// The constructor always overwrites this initial value with the value found in the
        /// session's value table.
        /// </summary>
        protected internal string SessionKey = ResponseParser.Encode(1, 333513043, '\u0080');

        public QueryNode3(TreeNode resource)
        {
            resource_in = resource;
            // DefaultContext is set by the static constructor, which runs before this constructor
            // can use it.
            _format = DefaultContext.BuildQueryText(resource);
            SessionKey = (string)ConnectionSession.GetValueTable().Get(resource_in.GetKeyText());
            try
            {
                // Get the params map
                JavaEnumeration e = resource.values.Elements();
                while (e.HasMoreElements()) {
                    ConnectionSetting part = (ConnectionSetting)e.NextElement();
                    string key = part.GetName();
                    // A duplicate setting name replaces the earlier tokenizer, so each name keeps
                    // only its last description.
                    Entries.Put(key, new PathTokenizer(part.GetDescription(), resource_in));
                }
            }
            catch (MIRORELException e)
            {
                // Errors while reading the settings are rethrown as a query exception that carries
                // the query text and the node.
                throw new QueryException(_format, TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedChannel), 1, 1094187275) + e.GetMessage(), resource_in);
            }
        }

        public void SetSession(FeedContext output)
        {
            output.SetLevel(resource_in.kind);
            output.NotifyStart(this);
            try
            {
                WriteEntries(this, output);
            }
            catch (MIRORELException e)
            {
                output.NotifyError(this, e);
                // The error is reported and then rethrown, and the finally block still sends the
                // end notification.
                throw;
            }
            finally
            {
                output.NotifyEnd(this);
            }
        }

        public static void WriteEntries(QueryNode3 resource, FeedContext output)
        {
            // The entry is popped before the parameter entry is created, and it is attached as the
            // parameters' child only after every value is set.
            ConfigNode input = output.PopEntry();
            ConfigNode parameters = output.CreateEntry();
            JavaEnumeration e = Utilities.TKeys<string, PathTokenizer>(resource.Entries);

            while (e.HasMoreElements())
            {
                string name = (string)e.NextElement();
                PathTokenizer value = resource.Entries.Get(name);
                parameters.SetValue(name, value.ReadSegment(output));
            }

            parameters.AddChild(input);
            output.RunCommand(resource.SessionKey, parameters, null, null, null);
        }

        public void SetContext(BufferedWriter writer)
        {
            if (writer is QueryFormatter)
            {
                WriteQuery((QueryFormatter)writer);
            }
            else
            {
                writer.Fail(GetResultText());
            }
        }

        public string GetResultText()
        {
            return this._format;
        }

        private void WriteQuery(QueryFormatter output)
        {
            // The first two slots hold the query text and the session key, followed by one name
            // and value pair per entry; with 3 entries this gives 8 slots.
            object[] args = new object[Entries.Size() * 2 + 2];
            int n = 0;
            args[n++] = _format;
            args[n++] = SessionKey;
            JavaEnumeration key = Utilities.TKeys<string, PathTokenizer>(Entries);
            while (key.HasMoreElements())
            {
                string name = (string)key.NextElement();
                object value = ValueConverter.GetValueOr<object>(Entries.Get(name), 790, '\u0321');
                args[n++] = name;
                args[n++] = (string)value;
            }
            output.Append2(StringResolver.DecodeString(5L, null, 994166261, 4));
            output.AppendValues(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 6, 675279284), new object[] { GetResultText(), args }).Append2(ResponseParser.Encode(5, 333517659, '\u007F'));
            output.AppendCurrent().Append2(ConnectionOption.DecodeString(13, 1116023032, 2)).BeginLine();
        }

        static QueryNode3()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DefaultContext = new ConnectionOptions(MIMEPart.Ⴃ(null, 1, '\u00C2', 278973916), null, null, null, new string[0]);
        }
    }
}

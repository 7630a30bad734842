using System;
using System.Text;
using MelmeTro.core;
using MelmeTro;

namespace DataAccess
{
    internal sealed class ResultRowProcessor : IResultTarget
    {
        internal static ConnectionOptions DefaultSettings;
        private String queryText;
        private PathTokenizer tokenizer;
        private String pendingValue;
        private MelmeTro.core.RowSortInfo.State state;

        static ResultRowProcessor()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DefaultSettings = new ConnectionOptions(ResponseParser.DecodeStringFromTable(5, 851951279, 'ê'), ResponseParser.DecodeStringAlternate(5, 333536879, 'Æ'), ResponseParser.DecodeStringFromTable(4, 851951288, 'J'), ResponseParser.DecodeStringAlternate(7, 333536787, 'É')
            , new String[] { });
        }

        public ResultRowProcessor(TreeNode node)
        {
            state = new MelmeTro.core.RowSortInfo.State();
            this.queryText = null;
            state.Cache = new MelmeTro.core.j2cs.JavaHashtable();
            this.pendingValue = null; state.BaseUrl = null;

            state.Node = node;
            queryText = DefaultSettings.BuildQueryText(node);
            state.BaseUrl = state.Node.navigator.Location as String;
            bool usesDefault = false;
            var entries = state.Node.values.Elements() as MelmeTro.core.j2cs.JavaEnumeration;
            while (entries.HasMoreElements())
            {
                var setting = (ConnectionSetting)entries.NextElement();
                var name = setting.GetName();//name
                var value = setting.GetDescription();//value
                if (StringMatcher3.Matches<String, String>(StringConverter2.Normalize<String>((String)name, '\u0008', '\u0012'), nsoftware.IPWorks.ECertMgr.DecodeText(6, 3, 675264309), 'Ƽ', 'ǜ') || StringMatcher3.Matches<String, String>(StringConverter2.Normalize<String>((String)name, 'š', 'Ż'), MelmeTro.core.MIMEPart.DecodeText(null, 1, 'x', 278967284), 'Ľ', 'ŝ'))
                    tokenizer = new PathTokenizer(value as string, state.Node);
                else if (StringMatcher3.Matches<String, String>(name as String, MelmeTro.core.ConnectionOption.DecodeString(15, 1116045113, 8), 'ϝ', 'ν'))
                {
                    if (SmpSessionTable.KeysEqual<String, String>(StringConverter2.Normalize<String>((String)value, 'c', 'y'), ReturnValueCommand.DecodeTableEntry(1079452913, 23, 8, 15L), 'i', '\u0007'))
                        usesDefault = true;
                }
                else if (StringMatcher3.Matches<String, String>(name as String, MelmeTro.Formatters.toitalic.DecodeText(991538228, '·', 6), '&', 'F'))
                    pendingValue = (String)value;
                else
                    throw new QueryException(this.GetResultText(), ConditionNormalizer2.ConcatOrReplace<String, String, String>(MelmeTro.core.MIMEPart.DecodeText(null, 4, 'q', 278985575), name as String, TDS.Core.TDS_Token.DecodeCachedString(typeof(BinaryFieldOps), 0, 1094158638), 'ʌ', 742), state.Node);
            }
            if (pendingValue != null && (tokenizer == null || SmpSessionTable.KeysEqual<String, String>(ObjectHelper.GetText<object>(tokenizer, 1011, 'τ'), ResponseParser.DecodeStringAlternate(1, 333513043, 'b'), 'ͼ', '̒')))
                throw new QueryException(this.GetResultText(), MelmeTro.core.MIMEPart.DecodeText(null, 1, 'Î', 278979605), state.Node);

            if (usesDefault && pendingValue == null && tokenizer != null)
            {
                var result = this.ResolveHost(null, tokenizer.ToString(), true);
                if (result is ISessionHost)
                    state.Node.GetParent().tag = (result as ISessionHost).GetSessionInfo();
            }
        }

        public void SetSession(FeedContext context)
        {
            context.SetLevel(state.Node.kind);
            context.NotifyStart(this);
            try
            {
                RunCommand(this, context);
            }
            catch (MelmeTro.MIRORELException ex)
            {
                context.NotifyError(this, ex);
                throw;
            }
            finally
            {
                context.NotifyEnd(this);
            }
        }
        public static void RunCommand(ResultRowProcessor processor, FeedContext context)
        {
            var result = processor.ResolveHost(context, processor.tokenizer.ReadSegment(context), false);
            if (result == null)
                return;
            if (context.ResultState.Scopes.GetDepth() > 200)
                throw new QueryException(processor.GetResultText(), MelmeTro.core.MIMEPart.DecodeText(null, 1, 'Á', 278979755), processor.state.Node);
            context.ResultState.Scopes.Push(result.GetSessionInfo());
            try
            {
                result.Attach(context);
            }
            finally
            {
                context.ResultState.Scopes.Pop();
            }
        }

        public String GetPendingValue()
        {
            return pendingValue as string;
        }

        public String ReadCachedValue()
        {
            String result;
            String key = ConfigParser.CombinePath((FeedContext)null, state.BaseUrl, ObjectHelper.GetText<object>(tokenizer, 664, 'ʯ'));
            if (ShellChannel.ContainsKeyOf<System.Collections.Hashtable, Object>(state.Cache, key, 843, 857))
                result = (String)state.Cache.Get(key);
            else
            {
                Object value = null;
                try
                {
                    value = ConfigParser.ReadValue((MelmeTro.MIRORELContext)null, key);
                }
                catch (MelmeTro.MIRORELException ex)
                {
                    throw new QueryException(this.GetResultText(), QueryPreparationStatement.ConcatenateValues<String, String>(nsoftware.IPWorks.ECertMgr.DecodeText(14, 3, 675269447), ProtocolException.FormatException(ex), 200, 222), state.Node);
                }
                state.Cache.Put(key, value as String);
                result = value as String;
            }
            return result as string;
        }

        private ISessionHost ResolveHost(FeedContext context, String url, Boolean useBaseName)
        {
            try
            {
                String original = url;
                String key = url;
                if (ShellChannel.ContainsKeyOf<System.Collections.Hashtable, Object>(state.Cache, key, 830, 812))
                    return (ISessionHost)state.Cache.Get(key);

                if (url == null || SmpSessionTable.KeysEqual<String, String>(url, ResponseParser.DecodeStringAlternate(7, 333513045, ' '), 'g', '\t'))
                    original = url = ConfigParser.ResolveConnection(context, url);

                String baseUrl = state.BaseUrl;
                if (StringMatcher3.Matches<String, String>(url, ResponseParser.DecodeStringAlternate(8, 333533669, 'Ý'), 'i', '\t'))
                    url = MelmeTro.core.j2cs.Converter.GetSubstring(url, execmodel.ExistsExecutor.LengthOf<String>(ResponseParser.DecodeStringAlternate(8, 333533669, '\u00AD'), 'ͽ', '͉'));
                if (Sha256Variant.IndexOfChar<String>(url, '~', 349, 299) == -1 && baseUrl != null)
                    url = ConfigParser.CombinePath(context, baseUrl, url);

                String source = url;
                String name = ConfigParser.NormalizeName(url);
                if (useBaseName)
                    name = baseUrl;

                Object host = null;
                if (!SessionHelper.IsKnownCode(1))
                    host = ConfigParser.CreateSession(context, source, name);
                if (host as ISessionHost == null)
                {
                    host = ConfigParser.ExecuteCommand(context, url, state.BaseUrl, original);
                    if (host as ISessionHost == null)
                        host = ConfigParser.CreateSession(context, source, name);
                }
                if (host as ISessionHost == null)
                {
                    var handler = new XmlEventHandler(source, name);
                    handler.OpenSource();
                    host = handler;
                }

                if (host is XmlEventHandler && state.Node != null)
                {
                    Object node = ((XmlEventHandler)host).CurrentNode;
                    state.Node.AttachChild(node as TreeNode);
                    ((TreeNode)node).SetParent(state.Node);
                }

                state.Cache.Put(key, (ISessionHost)host);
                return (ISessionHost)host;
            }
            catch (Exception ex)
            {
                throw new QueryException(this.GetResultText(), nsoftware.IPWorks.ECertMgr.DecodeText(10, 2, 675269420) + url + DaemonDataSourceFactory.ResolveName('à', 8, 1485138416, typeof(ValueListStatement)) + ProtocolException.FormatException(ex), state.Node);
            }
        }
        public String GetResultText()
        {
            return queryText;
        }
        public void SetContext(BufferedWriter writer)
        {
            if (writer is QueryFormatter)
                WriteSummary(writer as QueryFormatter);
            else
                writer.Fail(this.GetResultText());
        }
        private void WriteSummary(QueryFormatter formatter)
        {
            if (state.Node != null)
                formatter.AppendNode(state.Node).AppendNewLine();

            formatter.Append2(ResponseParser.DecodeStringFromTable(7, 851951257, '²')).Append2(ResponseParser.DecodeStringAlternate(1, 333536881, '`'));
            formatter.AppendValues(ResponseParser.DecodeStringFromTable(2, 851951260, '\u0083'), new object[]{this.GetResultText(), tokenizer, pendingValue, 
            DaemonDataSourceFactory.ResolveName('o', 4, 1485126899, typeof(OpmlEventForwarder))}).Append2(ResponseParser.DecodeStringAlternate(6, 333517656, '¢'));

            formatter.AppendCurrent().Append2(MelmeTro.core.ConnectionOption.DecodeString(4, 1116023038, 4)).BeginLine();
        }
    }
}

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data.SqlClient;
using System.Resources;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows.Forms;
using EvdeFen.Sql;
using nsoftware.IPWorks;
using nsoftware.IPWorksSSH;
using MelmeTro;
using MelmeTro.core.j2cs;
using MelmeTro.core;
using MelmeTro.Formatters;
using Community.CsharpSqlite.SQLiteClient;
using Community.CsharpSqlite;
using TDS.Core;
namespace DataAccess {
    internal class ConnectionSettings2 : IResultTarget {
        internal static ConnectionOptions Defaults;
        private PathTokenizer sourcePath;
        protected internal TreeNode Owner;
        protected internal string Host;
        private LoginPacketHandler.LoginState paths;
        private string resultText = null;
        public ConnectionSettings2(TreeNode node) {
            Owner = node;
            resultText = Defaults.BuildQueryText(node);
            string secondary = null;
            string primary = null;
            string host = null;
            string tertiary = null;
            string source = null;
            MelmeTro.core.j2cs.JavaEnumeration settings = (MelmeTro.core.j2cs.JavaEnumeration) Owner.values.Elements();
            while (settings.HasMoreElements()) {
                ConnectionSetting setting = (ConnectionSetting) settings.NextElement();
                string name = setting.GetName();
                string value = setting.GetDescription();
                if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675264285), 'ŗ', 'Ĺ')) {
                    secondary = value;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(10L, null, 994156104, 8), '˄', 'ʪ')) {
                    primary = value;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(5, 1116022940, 8), 'ΐ', 'Ͼ')) {
                    host = value;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079468377, 7, 6, 11L), '̳', '͝')) {
                    tertiary = value;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(6, 1116043229, 0), 'Ͷ', '̘')) {
                    source = value;
                }
                else {
                    throw new QueryException(this.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ((System.Collections.Generic.Dictionary<string, string>) null, 7, '\f', 278980257), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(Remote.Common.RemoteExceptions), 6, 1094186475), '\u0017', 125), Owner);
                }
            }
            Initialize(secondary, primary, host, tertiary, source);
        }
        public ConnectionSettings2(string resultText, string secondary, string primary, string host, string tertiary, string source) {
            this.resultText = resultText;
            Initialize(secondary, primary, host, tertiary, source);
        }
        private void Initialize(string secondary, string primary, string host, string tertiary, string source) {
            if (secondary != null) {
                paths.Secondary = new PathTokenizer(secondary, Owner);
            }
            if (primary != null) {
                paths.Primary = new PathTokenizer(primary, Owner);
            }
            if (host != null) {
                Host = host;
            }
            if (tertiary != null) {
                paths.Tertiary = new PathTokenizer(tertiary, Owner);
            }
            if (source != null) {
                this.sourcePath = new PathTokenizer(source, Owner);
            }
            if (paths.Primary == null && paths.Secondary == null) {
                throw new QueryException(this.GetResultText(), ResponseParser.DecodeStringFromTable(0, 851943708, 'v'), Owner);
            }
            if (this.sourcePath != null && paths.Primary != null) {
                throw new QueryException(this.GetResultText(), ResponseParser.DecodeStringAlternate(1, 333538710, 'Ý'), Owner);
            }
        }
        public void SetSession(FeedContext context) {
            context.SetLevel(Owner.kind);
            context.NotifyStart(this);
            try {
                try {
                    Traverse(this, context);
                }
                catch (MelmeTro.MIRORELException ex) {
                    context.NotifyError(this, ex);
                    throw;
                }
            }
            finally {
                context.NotifyEnd(this);
            }
        }
        public static void Traverse(ConnectionSettings2 setting, FeedContext context) {
            ConfigNode target = null;
            if (setting.paths.Secondary != null) {
                target = context.RequireEntry(setting.paths.Secondary.ReadSegment(context));
            }
            else {
                target = context.PopOperation();
            }
            string attribute = null;
            if (setting.paths.Primary != null) {
                attribute = setting.paths.Primary.ReadSegment(context);
            }
            if (attribute != null) {
                string value = setting.Render(context);
                int dot = Sha256Variant.IndexOfChar<string>(attribute, '.', 661, 739);
                if (setting.paths.Secondary != null && dot != -1) {
                    string[] parts = new string[5];
                    parts[0] = StringResolver.DecodeString(12L, null, 994169769, 5);
                    parts[1] = setting.paths.Secondary.ReadSegment(context);
                    parts[2] = ReturnValueCommand.DecodeTableEntry(1079496992, 18, 0, 2L);
                    parts[3] = attribute;
                    parts[4] = TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSettings7), 8, 1094158630);
                    throw new QueryException(setting.GetResultText(), nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 507, 472), setting.Owner);
                }
                if (dot == -1) {
                    target.SetValue(attribute, value);
                }
                else {
                    ConfigNode entry = context.RequireEntry(MelmeTro.core.j2cs.Converter.GetSubstring(attribute, 0, dot));
                    entry.SetValue(MelmeTro.core.j2cs.Converter.GetSubstring(attribute, dot + 1), value);
                }
            }
            if (setting.paths.Tertiary != null) {
                CommandBuilder command = new CommandBuilder(setting.paths.Tertiary.ReadSegment(context));
                target.AddAttributeValue(command.Name, command.Value);
            }
            if (setting.sourcePath != null) {
                ConfigNode source = context.GetEntry(setting.sourcePath.ReadSegment(context));
                if (source == null) {
                    throw new QueryException(setting.GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('â', 5, 1485113614, typeof(HeaderParser2)), setting.sourcePath.ReadSegment(context), MelmeTro.core.ConnectionOption.DecodeString(7, 1116044814, 5), 'Ī', 320), setting.Owner);
                }
                target.CopyChildrenFrom(source, true);
            }
        }
        protected internal virtual string Render(FeedContext context) {
            string result = ResponseParser.DecodeStringAlternate(5, 333513047, 'j');
            if (Host == null && Owner != null) {
                MelmeTro.core.j2cs.CoreStream previous = null;
                try {
                    TruncatingStream buffer = new TruncatingStream();
                    previous = context.GetOutputStream();
                    context.SetOutputStream(buffer);
                    MelmeTro.core.j2cs.JavaEnumeration children = (MelmeTro.core.j2cs.JavaEnumeration) ((MelmeTro.core.j2cs.JavaVector) Owner.GetCacheList()).Elements();
                    while (children.HasMoreElements()) {
                        IResultTarget child = (IResultTarget) ((TreeNode) children.NextElement()).tag;
                        if (child != null) {
                            child.SetSession(context);
                        }
                    }
                    result = ByteConverter.BuildTextFromBytes(buffer.ToByteArray());
                }
                finally {
                    context.SetOutputStream(previous);
                }
            }
            else if (Host != null) {
                result = new PathTokenizer(Host, Owner).ReadSegment(context);
            }
            return result;
        }
        public virtual string GetResultText() {
            return resultText;
        }
        public void SetContext(BufferedWriter writer) {
            if (writer is QueryFormatter) {
                WriteElement((QueryFormatter) writer, ResponseParser.DecodeStringFromTable(2, 851943621, 'Y'));
            }
            else {
                writer.Fail(this.GetResultText());
            }
        }
        protected internal void WriteElement(QueryFormatter formatter, string format) {
            if (Owner != null) {
                formatter.AppendNode(Owner).AppendNewLine();
            }
            if (Host == null && Owner != null) {
                string indent = formatter.Enter(StringResolver.DecodeString(6L, null, 994169906, 3));
                formatter.Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.MIMEPart.Ⴃ((System.Collections.Generic.Dictionary<string, string>) null, 3, '\u0010', 278980748), indent, ReturnValueCommand.DecodeTableEntry(1079497077, 1, 0, 10L), '\u001C', 118)).BeginLine();
                formatter.Append2(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675279403)).AppendNewLine().EndBlock();
                formatter.Append2(ResponseParser.DecodeStringAlternate(5, 333538725, '\u0001')).BeginLine();
                formatter.Append2(QueryPreparationStatement.ConcatenateValues<string, string>(indent, DaemonDataSourceFactory.ResolveName(':', 0, 1485143609, typeof(EvdeFen.Sql.SqlQueryStatement)), 498, 484));
                formatter.AppendCurrent().Append2(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnIdentifierResultSet), 5, 1094125577)).BeginLine();
                formatter.AppendCurrent().Append2(DaemonDataSourceFactory.ResolveName('\u0081', 1, 1485115338, typeof(NntpConnection))).BeginLine();
                MelmeTro.core.j2cs.JavaEnumeration children = (MelmeTro.core.j2cs.JavaEnumeration) ((MelmeTro.core.j2cs.JavaVector) Owner.GetCacheList()).Elements();
                while (children.HasMoreElements()) {
                    IResultTarget child = (IResultTarget) ((TreeNode) children.NextElement()).tag;
                    if (child != null) {
                        child.SetContext(formatter);
                    }
                }
                DefaultOptions options = new DefaultOptions();
                options.DefaultPrefix = StringResolver.DecodeString(10L, null, 994169891, 6);
                formatter.Append2(MelmeTro.core.ConnectionOption.DecodeString(5, 1116043260, 3)).BeginLine();
                formatter.Append2(MelmeTro.core.ConnectionOption.DecodeString(6, 1116042301, 0)).Append2(ResponseParser.DecodeStringAlternate(0, 333536880, '0'));
                formatter.AppendValues(MelmeTro.core.ConnectionOption.DecodeString(4, 1116042298, 7), new object[] { this.GetResultText(), paths.Secondary, paths.Primary, options, paths.Tertiary, this.sourcePath }).Append2(ResponseParser.DecodeStringAlternate(5, 333517659, '/'));
                formatter.AppendCurrent().Append2(MelmeTro.core.ConnectionOption.DecodeString(11, 1116023035, 1)).BeginLine().TrimTrailing();
                formatter.Append2(DaemonDataSourceFactory.ResolveName('±', 1, 1485124437, typeof(SymmetricAlgorithmBase))).AppendNewLine().EndBlock();
                formatter.AppendCurrent().Append2(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388209, 23, 1, 15L), indent, MelmeTro.core.ConnectionOption.DecodeString(8, 1116023038, 4), '\u000F', 101)).BeginLine().TrimTrailing();
            }
            else {
                if (Host != null) {
                    formatter.Append2(format).Append2(ResponseParser.DecodeStringAlternate(3, 333536883, '\u0093'));
                }
                formatter.AppendValues(format, new object[] { this.GetResultText(), paths.Secondary, paths.Primary, Host, paths.Tertiary, this.sourcePath }).Append2(ResponseParser.DecodeStringAlternate(6, 333517656, 'i'));
                formatter.AppendCurrent().Append2(MelmeTro.core.ConnectionOption.DecodeString(15, 1116023036, 6)).BeginLine();
            }
            formatter.Append2(ResponseParser.DecodeStringAlternate(5, 333518269, 'Y')).AppendNewLine();
        }
        static ConnectionSettings2() {
            QueryNormalizer2.RegisterResourceResolver();
            Defaults = new ConnectionOptions(ResponseParser.DecodeStringFromTable(4, 851943635, 'L'), ResponseParser.DecodeStringAlternate(0, 333538400, '\u0099'), ResponseParser.DecodeStringFromTable(4, 851943657, '©'), ResponseParser.DecodeStringAlternate(0, 333538414, '\u000F'), new string[0]);
        }
    }
}

/*
 * Builds a text script from a source ConfigNode. GetScript resets the body buffer, runs
 * BuildScript, and then wraps the body with an opening piece, a line for each recorded variable
 * declaration and a closing piece, unless IncludeData is set. BuildScript walks the sorted input
 * keys and splits each one at a colon. When a command differs from the supplied settings, it
 * records the command in the shared Variables table, and it writes statements through
 * AppendStatement into the shared body buffer while a running text grows alongside. In legacy
 * mode, CopyDefinitions first copies selected nodes into an output node and AppendSection writes
 * statements from them; otherwise AppendEntry handles the marked entries. Public flags steer which
 * blocks are written, and building sets some of them to suppress later blocks.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using System.Data.Common;
    using System.Security.Cryptography;
    using System.Text;
    using MelmeTro.core.j2cs;

    /// <summary>
    /// Callers set the public flags after construction and then call GetScript. Every writer method
    /// appends to the same body buffer, so the order of statements in the output is the order in
    /// which the writers are called during one build.
    /// </summary>
    internal sealed class ScriptGenerator
    {
        /// <summary>
        /// Starts false. AppendSection and AppendEntry set it for certain names. Once it is true,
        /// BuildScript neither writes the running text as a statement nor adds the closing text
        /// block.
        /// </summary>
        public bool IncludeHeader;

        /// <summary>
        /// Starts false and is set by AppendSection and AppendEntry for particular names. When it
        /// is true, BuildScript writes neither of the two hash statements derived from the running
        /// text.
        /// </summary>
        public bool HasIndexes;

        /// <summary>
        /// Starts false. AppendSection and AppendEntry set it when they write statements for
        /// particular names, which lets callers see after building that such a statement was
        /// written.
        /// </summary>
        public bool HasForeignKeys;

        /// <summary>
        /// Starts false and is set by a single AppendSection case. If it is still false after the
        /// entry loop, BuildScript appends a statement that holds the current timestamp.
        /// </summary>
        public bool HasConstraints;

        /// <summary>
        /// Defaults to true. It takes effect only with no header, data mode off and at least one
        /// command. Then BuildScript appends a fixed suffix to the running text and writes that
        /// text as a statement.
        /// </summary>
        public bool ShouldQuote;

        /// <summary>
        /// Defaults to true and gates both hash statements: the non-legacy one, which also needs at
        /// least one command, and the legacy one, which does not.
        /// </summary>
        public bool UseTransactions;

        /// <summary>
        /// Chooses between two paths. When true, BuildScript runs CopyDefinitions and AppendSection
        /// and drops the marked entries. When false, those entries go to AppendEntry. GetScript
        /// also picks its opening and closing pieces by this flag.
        /// </summary>
        public bool IsLegacyMode;

        /// <summary>
        /// Set from the constructor argument. It changes which names CopyDefinitions copies and
        /// which names AppendSection and AppendEntry act on. When it is true, GetScript returns the
        /// body without the declaration prologue and the closing piece.
        /// </summary>
        public bool IncludeData;

        /// <summary>
        /// When true, BuildScript brackets the entry statements with two fixed pieces on each side,
        /// builds every command from a fixed value instead of the input's string for the key, and
        /// leaves out the closing text block.
        /// </summary>
        public bool IsSilent;

        /// <summary>
        /// Read only in GetScript, and only together with IsSilent, to add two fixed pieces after
        /// the variable declarations.
        /// </summary>
        public bool IsVerbose;

        /// <summary>
        /// Shared mutable record used by every method. Input is the source node, Output holds
        /// copied definitions, Text is the running text, Settings holds the known values, Variables
        /// holds the recorded declarations, Builder creates commands and Body collects statements.
        /// </summary>
        private MelmeTro.FileOps.MakeDir.DirectoryOptions state;

        /// <summary>
        /// Settings may be null; BuildScript then treats every command key as changed and records
        /// it. The source node becomes Input, which nearly every method reads.
        /// </summary>
        internal ScriptGenerator(JavaHashtable settings, bool includeData, ConfigNode source)
        {
            // Every part of the state is first set to a default. The three arguments then
            // overwrite Settings, IncludeData and Input, so the earlier null and false values for
            // those do not last.
            this.state = new MelmeTro.FileOps.MakeDir.DirectoryOptions();
            this.state.Output = null;
            this.state.Input = null;
            // The running text starts from a fixed string. AppendToText appends to it and
            // BuildScript later embeds and hashes the result.
            this.state.Text = StringResolver.DecodeString(1L, null, 994170349, 3);
            this.state.Settings = null;
            this.IncludeHeader = false;
            this.HasIndexes = false;
            this.HasForeignKeys = false;
            this.HasConstraints = false;
            // ShouldQuote and UseTransactions are the only flags that start true. The quoted-text
            // and hash blocks are therefore written unless a caller clears these flags or building
            // sets the flags that block them.
            this.ShouldQuote = true;
            this.UseTransactions = true;
            this.state.Variables = new JavaHashtable();
            this.IsLegacyMode = false;
            this.IncludeData = false;
            this.state.Builder = new CommandBuilder();
            this.state.Body = new ByteBuffer();
            this.IsSilent = false;
            this.IsVerbose = false;
            this.state.Settings = settings;
            this.IncludeData = includeData;
            this.state.Input = source;
            // Output starts as an empty node; CopyDefinitions replaces it with a fresh one before
            // filling it.
            this.state.Output = new ConfigNode();
        }

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the
        /// QueryNormalizer2 resource resolver is registered before any method of this class runs.
        /// </summary>
        static ScriptGenerator()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Legacy-mode step that rebuilds Output from Input. A first pass copies, unchanged, every
        /// node named in one key list. A second pass takes the names in another list, removes a
        /// fixed-length prefix and maps the remainder onto fixed target keys. Each target key is
        /// written only when Output does not yet have it, so the first matching source name wins
        /// and later names with the same remainder are not copied.
        /// </summary>
        private void CopyDefinitions()
        {
            JavaVector names = this.state.Input.BuildValueList(nsoftware.IPWorks.ECertMgr.DecodeString(15, 6, 675266765), false) as JavaVector;
            // Output is replaced rather than added to, so nothing from an earlier build stays in
            // it.
            this.state.Output = new ConfigNode();
            for (int index = 0; index < names.Size(); index++)
            {
                string name = (string)names.ElementAt(index);
                // Copies the whole value list of that name into Output under the same name.
                this.state.Output.AppendValues(name, this.state.Input.FindNodes(name, false));
            }

            names = this.state.Input.BuildValueList(DaemonDataSourceFactory.ResolveName('C', 3, 1485111686, typeof(TDS.Core.TDS_MsgToken)), false) as JavaVector;
            for (int index = 0; index < names.Size(); index++)
            {
                // Each name is processed inside its own try block. An exception from one name is
                // caught and discarded, so the remaining names are still processed, and Output
                // keeps whatever that name wrote before it failed.
                try
                {
                    string name = (string)names.ElementAt(index);
                    JavaVector values = this.state.Input.FindNodes(name, false);
                    // The suffix is the part of the name after a prefix whose length is taken from
                    // a fixed string.
                    string suffix = MelmeTro.core.j2cs.Converter.GetSubstring(name, execmodel.ExistsExecutor.GetLength<string>(ResponseParser.DecodeStringFromTable(7, 851948262, 'I'), 'Ȉ', 'ȼ'));
                    if (SmpSessionTable.KeysEqual<string, string>(suffix, DaemonDataSourceFactory.ResolveName('\u0096', 3, 1485114254, typeof(MelmeTro.core.SQLBrokerConfigBase)), 'A', '/'))
                    {
                        // This find-before-append check is why the first source name with this
                        // suffix wins and the values of later names with the same suffix are
                        // ignored.
                        if (this.state.Output.FindNodes(MelmeTro.core.ConnectionOption.DecodeString(2, 1116042671, 4), false) == null)
                        {
                            this.state.Output.AppendValues(MelmeTro.core.ConnectionOption.DecodeString(5, 1116042659, 8), values);
                        }
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(suffix, ResponseParser.DecodeStringFromTable(5, 851960559, '\t'), 'ζ', 'Ϙ'))
                    {
                        // This suffix is copied only when IncludeData is set. Its values go under
                        // two target keys, and each key has its own presence check.
                        if (this.IncludeData)
                        {
                            if (this.state.Output.FindNodes(MelmeTro.core.ConnectionOption.DecodeString(1, 1116040092, 2), false) == null)
                            {
                                this.state.Output.AppendValues(MelmeTro.core.ConnectionOption.DecodeString(8, 1116040095, 1), values);
                            }
                            if (this.state.Output.FindNodes(DaemonDataSourceFactory.ResolveName('ÿ', 1, 1485111804, typeof(execmodel.BaseValue.ShortOperand2)), false) == null)
                            {
                                this.state.Output.AppendValues(DaemonDataSourceFactory.ResolveName('¶', 8, 1485111797, typeof(AliasResolver)), values);
                            }
                        }
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(suffix, MelmeTro.core.ConnectionOption.DecodeString(11, 1116032512, 2), 'Ă', 'Ŭ'))
                    {
                        if (this.state.Output.FindNodes(TDS.Core.TDS_Token.DecodeCachedString(typeof(ArgumentHolder), 0, 1094126545), false) == null)
                        {
                            this.state.Output.AppendValues(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DbMetaDataCollectionNames), 4, 1094126549), values);
                        }
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(suffix, MelmeTro.core.ConnectionOption.DecodeString(15, 1116042708, 8), 'Η', 'Ϲ'))
                    {
                        if (this.state.Output.FindNodes(nsoftware.IPWorks.ECertMgr.DecodeString(14, 6, 675279196), false) == null)
                        {
                            this.state.Output.AppendValues(nsoftware.IPWorks.ECertMgr.DecodeString(10, 6, 675279196), values);
                        }
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(suffix, MelmeTro.core.ConnectionOption.DecodeString(5, 1116043479, 4), 'Ƹ', 'ǖ'))
                    {
                        // Only the first source name with this suffix gets through the check. For
                        // each of its values, the two SetAttribute calls run again with that
                        // value.
                        if (this.state.Output.FindNodes(MelmeTro.core.ConnectionOption.DecodeString(0, 1116042692, 6), false) == null)
                        {
                            for (int position = 0; position < values.Size(); position++)
                            {
                                string value = (string)values.ElementAt(position);
                                this.state.Output.SetAttribute(MelmeTro.core.ConnectionOption.DecodeString(12, 1116042693, 7), value);
                                this.state.Output.SetAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(5, 6, 675266806), StringResolver.DecodeString(13L, null, 994170428, 0));
                            }

                            // Extra entries come from a separate input key and may be absent. In
                            // that case only the attributes set above are written.
                            JavaVector extras = this.state.Input.FindNodes(ReturnValueCommand.DecodeTableEntry(1079388635, 0, 4, 0L), false);
                            if (extras != null)
                            {
                                for (int position = 0; position < extras.Size(); position++)
                                {
                                    string extra = (string)extras.ElementAt(position);
                                    this.state.Output.SetAttribute(MelmeTro.core.ConnectionOption.DecodeString(4, 1116042689, 3), extra);
                                    this.state.Output.SetAttribute(nsoftware.IPWorks.ECertMgr.DecodeString(15, 7, 675266807), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerForm.ServiceItem), 6, 1094126537));
                                    // The matching text is read from the input with index position
                                    // + 1. For the first extra, at position 0, index 1 is
                                    // requested.
                                    string text = (string)this.state.Input.GetValueAt(ResponseParser.DecodeStringFromTable(3, 851945322, '\u008C'), position + 1);
                                    // The target key joins a fixed string with position + 1, so
                                    // the numbering of the extras starts at 1 instead of 0.
                                    this.state.Output.SetValue((string)MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>(DaemonDataSourceFactory.ResolveName('|', 8, 1485111781, typeof(StringValueFormula)), position + 1, '̐', 834), text);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds one fragment to the running text for each value stored under the given input key.
        /// Each fragment joins a fixed opener, the key, a fixed separator, the value run through
        /// ConfigParser.EscapeText and a fixed closer. A key with two values adds two fragments.
        /// BuildScript later embeds and hashes this text, so any change here changes the hash.
        /// </summary>
        private void AppendToText(string name)
        {
            JavaVector values = this.state.Input.FindNodes(name, false);
            for (int index = 0; index < values.Size(); index++)
            {
                string value = (string)values.ElementAt(index);
                string[] parts = new string[6];
                parts[0] = this.state.Text;
                parts[1] = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EvdeFenConnectionLogEvent), 2, 1094182755);
                parts[2] = name;
                parts[3] = ResponseParser.DecodeStringFromTable(1, 851948219, 'ò');
                parts[4] = ConfigParser.EscapeText(value);
                parts[5] = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IERESTEvents), 1, 1094182687);
                // The previous Text is the first part of the join, so each pass adds to everything
                // written before and never replaces it.
                this.state.Text = (string)nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 534, 565);
            }
        }

        /// <summary>
        /// Writes one body block for each column listed in Output under a fixed prefix joined with
        /// the name. Kinds, qualifiers and options are parallel lists under the same prefix plus
        /// fixed suffixes, and they are matched to columns by index. If a list is missing, too
        /// short or null at that index, its part is left out; a missing kind falls back to a fixed
        /// default.
        /// </summary>
        private void AppendIndex(string name)
        {
            string prefix = (string)QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(11L, null, 994165415, 5), name, 113, 103);
            JavaVector columns = this.state.Output.FindNodes(prefix, false);
            JavaVector kinds = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, ResponseParser.DecodeStringFromTable(3, 851945333, '§'), 375, 353), false);
            JavaVector qualifiers = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, nsoftware.IPWorks.ECertMgr.DecodeString(13, 5, 675266789), 941, 955), false);
            JavaVector options = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0017', 278981124), 392, 414), false);
            for (int index = 0; index < columns.Size(); index++)
            {
                // The default kind is set again for each column, so a kind given for one column
                // never carries over to the next.
                string kind = ResponseParser.DecodeStringAlternate(1, 333539410, 'v');
                string column = ConfigParser.EscapeText((string)columns.ElementAt(index));
                // All three checks must pass. For columns [a, b] and kinds [x], the second column
                // has index 1 and kinds.Size() of 1, which is not above 1, so it keeps the default
                // kind.
                if (kinds != null && kinds.Size() > index && kinds.ElementAt(index) != null)
                {
                    kind = (string)kinds.ElementAt(index);
                }

                // The opening piece carries the name and the kind. The kind goes through
                // EscapeText whether it came from the list or from the default.
                string[] parts = new string[5];
                parts[0] = nsoftware.IPWorks.ECertMgr.DecodeString(6, 1, 675264704);
                parts[1] = name;
                parts[2] = MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0084', 278981120);
                parts[3] = ConfigParser.EscapeText(kind);
                parts[4] = ResponseParser.DecodeStringFromTable(2, 851947733, '\u0015');
                this.state.Body.Append((string)nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 713, 746));

                // Qualifier and option texts go through EscapeText before
                // ConditionNormalizer2.ConcatOrReplace wraps them in their fixed pieces.
                if (qualifiers != null && qualifiers.Size() > index && qualifiers.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(2, 1116042743, 4), ConfigParser.EscapeText((string)qualifiers.ElementAt(index)), ResponseParser.DecodeStringFromTable(2, 851947733, '\u0017'), 'ʫ', 705));
                }
                if (options != null && options.Size() > index && options.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388623, 0, 0, 3L), ConfigParser.EscapeText((string)options.ElementAt(index)), ResponseParser.DecodeStringFromTable(2, 851947733, '\u0019'), '̦', 844));
                }
                // The column itself is written after the optional parts. The block then closes
                // with a fixed piece that carries the name again.
                this.state.Body.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(DelegatingStream), 5, 1094168030));
                this.state.Body.Append(column);
                this.state.Body.Append(ReturnValueCommand.DecodeTableEntry(1079453571, 26, 0, 11L) + name + TDS.Core.TDS_Token.DecodeCachedString(typeof(RangeState), 5, 1094168030));
            }
        }

        /// <summary>
        /// Legacy-mode dispatcher for one name taken from Output. It reads the copied values under
        /// a fixed prefix joined with the name and returns when there are none. Otherwise it
        /// compares the name with a fixed set of names and calls AppendVariable, AppendStatement,
        /// AppendParameters, AppendIndex or AppendColumns. For some names it also sets
        /// IncludeHeader, HasIndexes, HasForeignKeys or HasConstraints. A name that matches no case
        /// writes nothing.
        /// </summary>
        private void AppendSection(string name)
        {
            JavaVector values = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(1L, null, 994165411, 1), name, 721, 711), false);
            if (values == null)
            {
                return;
            }

            // Only the first copied value is read here. The helper methods do their own lookups.
            string value = (string)values.ElementAt(0);
            // Two of the names depend on IncludeData: one is written only when data mode is off,
            // the other only when it is on. Either one sets IncludeHeader, which later stops
            // BuildScript's quoted-text statement and closing text block.
            if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnMetadata), 1, 1094186870), 'ť', 'ċ') && !this.IncludeData)
            {
                this.AppendVariable(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxProfile), 6, 1094186865));
                this.IncludeHeader = true;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(6, 851945224, 'p'), '˰', 'ʞ') && this.IncludeData)
            {
                this.AppendVariable(ResponseParser.DecodeStringFromTable(8, 851945222, 'Ú'));
                this.IncludeHeader = true;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeString(3, 4, 675257947), 'â', '\u008C') && !this.IncludeData)
            {
                if (!StringMatcher3.Matches<string, string>(value, ResponseParser.DecodeStringFromTable(2, 851953129, '('), 's', '\u0013'))
                {
                    // A value that does not match a fixed pattern under StringMatcher3.Matches
                    // gets a fixed string joined in front of it; a value that already matches is
                    // left as it is.
                    value = (string)QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('÷', 2, 1485111771, typeof(execmodel.SelectStatement)), value, 65, 87);
                }
                this.AppendStatement(nsoftware.IPWorks.ECertMgr.DecodeString(9, 1, 675257950), value, (string[])null, (string[])null);
                this.HasIndexes = true;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(10, 1116042727, 0), 'ɰ', 'Ȟ'))
            {
                // Two different names lead to AppendParameters, and each passes its own fixed name
                // rather than the name that matched.
                this.AppendParameters(ReturnValueCommand.DecodeTableEntry(1079388666, 30, 0, 9L));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('\u0015', 4, 1485114249, typeof(global::ExpressionNode)), 'Ħ', 'ň'))
            {
                this.AppendVariable(DaemonDataSourceFactory.ResolveName('ó', 0, 1485114253, typeof(CultureHelper)));
                this.HasForeignKeys = true;
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(7L, null, 994170418, 2), '\r', 'c'))
            {
                // AppendIndex receives a fixed name, not the matched name, so its prefix lookup
                // does not depend on which name triggered it.
                this.AppendIndex(StringResolver.DecodeString(5L, null, 994170423, 7));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(8, 1116042731, 2), 'ɮ', 'Ȁ'))
            {
                this.AppendParameters(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0088', 278981136));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u001B', 278981217), 'F', '('))
            {
                // Columns are likewise written under a fixed name passed to AppendColumns.
                this.AppendColumns(MelmeTro.core.ConnectionOption.DecodeString(13, 1116043472, 3));
            }
            else if (name.Equals(ResponseParser.DecodeStringFromTable(0, 851945219, '+')))
            {
                // This case compares with plain string.Equals rather than the KeysEqual helper the
                // other cases use. Setting HasConstraints makes BuildScript skip its timestamp
                // statement.
                this.AppendStatement(ResponseParser.DecodeStringFromTable(4, 851945223, '\u0004'), value, (string[])null, (string[])null);
                this.HasConstraints = true;
            }
        }

        /// <summary>
        /// Writes one body block for each column listed in Output under a fixed prefix, the name
        /// and a fixed suffix. Type, size, scale, default and extra are parallel lists matched by
        /// index, and each part is written only when present at that index. Only the column name
        /// and the default go through ConfigParser.EscapeText; types, sizes, scales and extras are
        /// inserted as stored.
        /// </summary>
        private void AppendColumns(string name)
        {
            string prefix = (string)QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(15L, null, 994165410, 0), name, 530, 516);
            JavaVector columns = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, DaemonDataSourceFactory.ResolveName('æ', 3, 1485111745, typeof(ExtendedDialStruct)), 999, 1009), false);
            JavaVector types = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, MelmeTro.core.ConnectionOption.DecodeString(2, 1116041730, 6), 183, 161), false);
            JavaVector sizes = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, DaemonDataSourceFactory.ResolveName('1', 5, 1485127396, typeof(MelmeTro.core.XmlUtilities)), 71, 81), false);
            JavaVector scales = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, StringResolver.DecodeString(8L, null, 994170410, 1), 314, 300), false);
            JavaVector defaults = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, MelmeTro.Formatters.toitalic.DecodeString(991536662, '\u0097', 2), 861, 843), false);
            JavaVector extras = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, TDS.Core.TDS_Token.DecodeCachedString(typeof(AesCipherBase.BufferedCipherTransform), 7, 1094126588), 852, 834), false);
            // The column list alone sets the number of blocks. Entries past its end in the
            // parallel lists are never written, and a column beyond the end of a shorter list
            // simply loses that part.
            for (int index = 0; index < columns.Size(); index++)
            {
                string[] parts = new string[5];
                parts[0] = nsoftware.IPWorks.ECertMgr.DecodeString(3, 4, 675264709);
                parts[1] = name;
                parts[2] = StringResolver.DecodeString(0L, null, 994166351, 5);
                parts[3] = ConfigParser.EscapeText((string)columns.ElementAt(index));
                parts[4] = ResponseParser.DecodeStringFromTable(3, 851947732, 'æ');
                this.state.Body.Append((string)nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 653, 686));

                if (types != null && types.Size() > index && types.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(8, 851945245, '«'), (string)types.ElementAt(index), ResponseParser.DecodeStringFromTable(5, 851947730, 'Ç'), 'Ψ', 962));
                }
                if (sizes != null && sizes.Size() > index && sizes.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(6, 851945258, '{'), (string)sizes.ElementAt(index), ResponseParser.DecodeStringFromTable(5, 851947730, 'Â'), '\u0344', 814));
                }
                if (scales != null && scales.Size() > index && scales.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(0, 851945254, 'È'), (string)scales.ElementAt(index), ResponseParser.DecodeStringFromTable(0, 851947735, 'w'), 'Ő', 314));
                }
                if (defaults != null && defaults.Size() > index && defaults.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(0, 851945268, '\u009D'), ConfigParser.EscapeText((string)defaults.ElementAt(index)), ResponseParser.DecodeStringFromTable(5, 851947730, '\r'), 'Â', 168));
                }
                if (extras != null && extras.Size() > index && extras.ElementAt(index) != null)
                {
                    // Extras are joined with string.Concat between their own fixed pieces, not
                    // with ConcatOrReplace like the other parts.
                    this.state.Body.Append(string.Concat(ResponseParser.DecodeStringAlternate(0, 333539423, '\u0098'), (string)extras.ElementAt(index), ResponseParser.DecodeStringFromTable(2, 851947733, '9')));
                }
                // Every column block ends with the same fixed closer, which does not repeat the
                // name.
                this.state.Body.Append(ReturnValueCommand.DecodeTableEntry(1079500419, 7, 1, 6L));
            }
        }

        /// <summary>
        /// Writes one block for each parameter listed under a prefix plus a fixed suffix, where the
        /// prefix is a fixed string joined with the name. Types and directions are parallel lists
        /// matched by index and are written only when present. Parameter, type and direction values
        /// are inserted as stored, with no EscapeText call.
        /// </summary>
        private void AppendParameters(string name)
        {
            string prefix = (string)QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(4L, null, 994165413, 7), name, 154, 140);
            JavaVector parameters = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, ResponseParser.DecodeStringFromTable(7, 851945166, 'I'), 734, 712), false);
            JavaVector types = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, nsoftware.IPWorks.ECertMgr.DecodeString(6, 6, 675267344), 955, 941), false);
            JavaVector directions = this.state.Output.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(prefix, MelmeTro.core.MIMEPart.DecodeString(null, 8, '\u0096', 278981238), 374, 352), false);
            for (int index = 0; index < parameters.Size(); index++)
            {
                // Each parameter block opens and closes with pieces that carry the name, so two
                // parameters give two complete blocks, not one shared block.
                this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(9, 4, 675264709), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbDataAccess.DelegateInfo), 1, 1094168026), '̞', 884));
                this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(6, 851945159, 'F'), (string)parameters.ElementAt(index), nsoftware.IPWorks.ECertMgr.DecodeString(14, 8, 675267370), 'ƾ', 468));
                if (types != null && types.Size() > index && types.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(5, 851945203, '\u0002'), (string)types.ElementAt(index), nsoftware.IPWorks.ECertMgr.DecodeString(0, 3, 675267371), 'Ⱦ', 596));
                }
                if (directions != null && directions.Size() > index && directions.ElementAt(index) != null)
                {
                    this.state.Body.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(3, 851945101, 'w'), (string)directions.ElementAt(index), nsoftware.IPWorks.ECertMgr.DecodeString(8, 6, 675267415), '˜', 694));
                }
                this.state.Body.Append(string.Concat(ReturnValueCommand.DecodeTableEntry(1079453570, 2, 1, 6L), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock24), 1, 1094168026)));
            }
        }

        /// <summary>
        /// Writes one body block for a single value stored in Output under a fixed prefix joined
        /// with the name. Its type is read from the same key plus a fixed suffix, and a fixed
        /// default type is used when none is stored.
        /// </summary>
        private void AppendVariable(string name)
        {
            string key = (string)QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(2L, null, 994165412, 6), name, 150, 128);
            string value = this.state.Output.TryGetValue(key, false);
            string type = this.state.Output.TryGetValue((string)QueryPreparationStatement.ConcatenateValues<string, string>(key, DaemonDataSourceFactory.ResolveName('ª', 6, 1485127399, typeof(execmodel.BaseValue.FloatOperand)), 595, 581), false);
            if (type == null)
            {
                type = TDS.Core.TDS_Token.DecodeCachedString(typeof(AlgorithmRegistry), 7, 1094182807);
            }
            // The value goes through ConfigParser.EscapeText unless the type equals one particular
            // fixed type, in which case it is written as stored.
            if (!SmpSessionTable.KeysEqual<string, string>(type, StringResolver.DecodeString(3L, null, 994170494, 8), 'ʳ', '˝'))
            {
                value = ConfigParser.EscapeText(value);
            }

            // The opening piece carries the name and the type. The value follows, then a closing
            // piece that carries the name again.
            string[] parts = new string[5];
            parts[0] = nsoftware.IPWorks.ECertMgr.DecodeString(6, 8, 675264713);
            parts[1] = name;
            parts[2] = ResponseParser.DecodeStringFromTable(0, 851945260, '2');
            parts[3] = type;
            parts[4] = MelmeTro.core.MIMEPart.DecodeString(null, 5, 'Ø', 278965840);
            this.state.Body.Append((string)nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 50, 17));
            this.state.Body.Append(value);
            this.state.Body.Append(string.Concat(ReturnValueCommand.DecodeTableEntry(1079453579, 18, 8, 14L), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ExprEval), 7, 1094168028)));
        }

        /// <summary>
        /// Fills Body, Variables and Text for GetScript. In legacy mode, definitions are first
        /// copied and written as sections. Every input key is then sorted and processed in order.
        /// After the loop, flag-gated blocks follow: the quoted running text, a hash of that text
        /// in one of two forms, a timestamp and a closing block that embeds the text. Order
        /// matters, since the hash covers text appended just before it.
        /// </summary>
        private void BuildScript()
        {
            // A null filter asks BuildValueList for every key of Input. If the result is null, the
            // entry loop is skipped and hasCommands stays false.
            JavaVector entries = this.state.Input.BuildValueList(null, false) as JavaVector;
            if (this.IsLegacyMode)
            {
                this.CopyDefinitions();
                JavaVector names = this.state.Output.BuildValueList(null, false) as JavaVector;
                for (int index = 0; index < names.Size(); index++)
                {
                    // A prefix whose length comes from a fixed string is cut from each Output
                    // name, and AppendSection then adds its own prefix again to look up the
                    // values.
                    string section = (string)ManagedRsa.DecodeConstant<string>((string)names.Get(index), execmodel.ExistsExecutor.GetLength<string>(StringResolver.DecodeString(10L, null, 994165415, 5), '͔', '͠'), 70, 't');
                    this.AppendSection(section);
                }
            }

            // Set by the first entry that reaches command handling. It gates the quoted-text block
            // and the non-legacy hash block, and in legacy mode it decides whether the running
            // text is replaced.
            bool hasCommands = false;
            if (entries != null)
            {
                // The entries are sorted in place, so statements in Body and fragments in Text
                // follow the sorted order.
                EvdeFen.Sql.SqlMemoryQueryStatement.Sort<ArrayList>(entries, 82, 116);
                // In silent mode, two fixed pieces open the statements here and two more close
                // them after the loop, so everything the loop writes sits between them.
                if (this.IsSilent)
                {
                    this.state.Body.Append(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'º', 278986560));
                    this.state.Body.Append(MelmeTro.core.MIMEPart.DecodeString(null, 1, '\u0007', 278981308));
                }

                for (int index = 0; index < entries.Size(); index++)
                {
                    string entry = (string)entries.ElementAt(index);
                    string key;
                    string value;
                    // Splits the entry at a colon. For a made-up entry abc:def, separator is 3, so
                    // key becomes abc and value becomes def. An entry with no colon keeps its
                    // whole text as the value under a fixed default key.
                    int separator = Sha256Variant.IndexOfChar<string>(entry, ':', 304, 326);
                    if (separator == -1)
                    {
                        key = nsoftware.IPWorks.ECertMgr.DecodeString(8, 2, 675263094);
                        value = entry;
                    }
                    else
                    {
                        key = MelmeTro.core.j2cs.Converter.GetSubstring(entry, 0, separator);
                        value = MelmeTro.core.j2cs.Converter.GetSubstring(entry, separator + 1);
                    }

                    if (key == null)
                    {
                        continue;
                    }

                    // Entries with one fixed key are handed to AppendEntry, with the value part as
                    // the name, but only outside legacy mode. In both modes such entries are not
                    // counted as commands.
                    if (SmpSessionTable.KeysEqual<string, string>(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(IColumnResolver), 2, 1094182887), 'ʬ', '˂'))
                    {
                        if (!this.IsLegacyMode)
                        {
                            this.AppendEntry(value);
                        }
                        continue;
                    }

                    // Entries with a second fixed key are skipped completely: no command, no text
                    // fragment and no statement.
                    if (SmpSessionTable.KeysEqual<string, string>(key, nsoftware.IPWorks.ECertMgr.DecodeString(15, 5, 675280836), '·', 'ϩ'))
                    {
                        continue;
                    }

                    // Any other key is a command. It may be recorded, its values are added to the
                    // running text and, unless the entry holds an at sign, each value becomes a
                    // statement.
                    hasCommands = true;
                    string command;
                    // In silent mode the builder receives a fixed string, so the command does not
                    // depend on the input's own string for the key.
                    if (this.IsSilent)
                    {
                        command = (string)this.state.Builder.BuildCommand(key, ResponseParser.DecodeStringFromTable(7, 851948350, 's'));
                    }
                    else
                    {
                        command = (string)this.state.Builder.BuildCommand(key, this.state.Input.LookupString(key));
                    }

                    // The whole entry, colon part included, is the input key used to collect the
                    // text fragments.
                    this.AppendToText(entry);
                    // A key counts as unchanged only when Settings exists, has the key, and its
                    // value matches the new command under KeysEqual. With Settings null, every
                    // command key is recorded.
                    bool unchanged = this.state.Settings != null
                        && this.state.Settings.Get(key) != null
                        && SmpSessionTable.KeysEqual<string, string>((string)this.state.Settings.Get(key), command, 'ʈ', '˦');
                    // A changed or new key is stored in Variables under the key itself, and
                    // GetScript writes a declaration line for each stored value.
                    if (!unchanged)
                    {
                        if (command != null)
                        {
                            this.state.Variables.Put(key, command);
                        }
                        else
                        {
                            // When the builder returns null, a fallback that wraps the key in
                            // fixed pieces is stored instead, so every changed key still gets a
                            // declaration.
                            this.state.Variables.Put(key, ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333533636, '_'), key, DaemonDataSourceFactory.ResolveName('m', 3, 1485126869, typeof(BufferedDataStream)), '̞', 884));
                        }
                    }

                    // Entries that contain an at sign add a command and text fragments but no
                    // statements.
                    if (Sha256Variant.IndexOfChar<string>(entry, '@', 794, 876) == -1)
                    {
                        JavaVector values = this.state.Input.FindNodes(entry, false);
                        for (int position = 0; position < values.Size(); position++)
                        {
                            string item = (string)values.ElementAt(position);
                            // Statement names join the key, a fixed separator and the value part.
                            // For abc:def, each stored value becomes one statement whose name is
                            // built from abc and def.
                            this.AppendStatement((string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(key, ResponseParser.DecodeStringFromTable(0, 851956694, 'v'), value, 'λ', 977), item, (string[])null, (string[])null);
                        }
                    }
                }

                if (this.IsSilent)
                {
                    this.state.Body.Append(DaemonDataSourceFactory.ResolveName('\u000E', 1, 1485111409, typeof(DelegateComparer)));
                    this.state.Body.Append(ReturnValueCommand.DecodeTableEntry(1079500437, 27, 1, 14L));
                }
            }

            // Needs no header statement, data mode off, at least one command and ShouldQuote set.
            // A fixed suffix is appended to Text first, so the hash below covers it; the text is
            // then written as a statement after EscapeText.
            if (!this.IncludeHeader && !this.IncludeData && hasCommands && this.ShouldQuote)
            {
                this.state.Text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(this.state.Text, MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u00A0', 278984641), 967, 977);
                this.AppendStatement(ResponseParser.DecodeStringFromTable(1, 851960555, '¨'), this.state.Text, true, (string[])null, (string[])null);
            }

            // Non-legacy hash block, skipped when HasIndexes is set. The running text is turned
            // into bytes with the encoding from PacketCipher.GetEncoding, hashed by a Sha1Hasher2
            // through the ComputeHash helper and encoded by IdeaEncryptor.EncodeBase64. It is then
            // written as a statement with one fixed attribute.
            if (!this.HasIndexes && this.UseTransactions && hasCommands && !this.IsLegacyMode)
            {
                HashAlgorithm hasher = new Sha1Hasher2();
                byte[] hash = (byte[])MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hasher, nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(PacketCipher.GetEncoding(849, 807), this.state.Text, 403, 'ǖ'), 22, 70);
                string[] attributeNames = new string[1];
                attributeNames[0] = StringResolver.DecodeString(5L, null, 994170520, 1);
                string[] attributeValues = new string[1];
                attributeValues[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.IETripleDESEvents), 0, 1094166851);
                this.AppendStatement(MelmeTro.core.ConnectionOption.DecodeString(7, 1116032514, 0), IdeaEncryptor.EncodeBase64(hash, '5', 68), attributeNames, attributeValues);
            }

            // Legacy hash block, which does not need any command. With no commands, Text is first
            // replaced by a fixed string, so the hash covers that string and not the text built so
            // far.
            if (this.IsLegacyMode)
            {
                if (!hasCommands)
                {
                    this.state.Text = nsoftware.IPWorks.ECertMgr.DecodeString(8, 2, 675267398);
                }
                if (!this.HasIndexes && this.UseTransactions)
                {
                    HashAlgorithm hasher = new Sha1Hasher2();
                    byte[] hash = (byte[])MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hasher, nsoftware.IPWorks.DefaultEXMLEvents.EncodeStringBytes<Encoding, string>(PacketCipher.GetEncoding(112, 6), this.state.Text, 603, 'Ȟ'), 60, 108);
                    // Unlike the non-legacy block, this one joins a fixed string in front of the
                    // encoded hash and writes no attribute.
                    this.AppendStatement(nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675257943), (string)QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('I', 1, 1485111768, typeof(DeferredResult)), IdeaEncryptor.EncodeBase64(hash, '˿', 654), 8, 30), (string[])null, (string[])null);
                }
            }

            // Only one AppendSection case sets HasConstraints. Outside legacy mode, this timestamp
            // statement is therefore written unless a caller has set the field.
            if (!this.HasConstraints)
            {
                string stamp = (string)StringHelpers.CurrentTimestamp();
                this.AppendStatement(ResponseParser.DecodeStringFromTable(3, 851945216, '\u0099'), stamp, (string[])null, (string[])null);
            }

            // The closing block embeds Text between fixed pieces without EscapeText. It is left
            // out when a header statement was written or in silent mode.
            if (!this.IncludeHeader && !this.IsSilent)
            {
                this.state.Body.Append(MelmeTro.Formatters.toitalic.DecodeString(991536520, 'd', 7));
                this.state.Body.Append(ReturnValueCommand.DecodeTableEntry(1079388786, 6, 5, 8L) + this.state.Text + ReturnValueCommand.DecodeTableEntry(1079388807, 16, 3, 10L));
                this.state.Body.Append(StringResolver.DecodeString(1L, null, 994170510, 1));
            }
        }

        /// <summary>
        /// Handles one entry name from BuildScript outside legacy mode. Values come from Input
        /// under a fixed prefix joined with the name, and most cases use the first one. IncludeData
        /// chooses between two fixed tables of names. A match writes one or more statements,
        /// sometimes with attributes read from fixed Input keys, and may set IncludeHeader,
        /// HasForeignKeys or HasIndexes. When neither table matches, two pattern cases may still
        /// write one statement per stored value.
        /// </summary>
        private void AppendEntry(string name)
        {
            JavaVector values = this.state.Input.FindNodes((string)QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringFromTable(6, 851948263, 'P'), name, 410, 396), false);
            // Reading element 0 requires at least one stored value under this name.
            string value = (string)values.ElementAt(0);
            bool handled = true;
            if (this.IncludeData)
            {
                // These six names are written under their own name, with the first value run
                // through EscapeText.
                if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('t', 7, 1485114250, typeof(MelmeTro.core.RemoveQualifier)), '\r', 'c')
                    || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(7, 1116043477, 6), 'ɼ', 'Ȓ')
                    || SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeString(4, 4, 675267459), 'ƭ', 'ǃ')
                    || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeString(991538231, 'E', 5), '\u000B', 'e')
                    || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeString(991536528, '~', 6), 'ʙ', '˷')
                    || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(3, 851945091, 'î'), '˄', 'ʪ'))
                {
                    this.AppendStatement(name, value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(1, 851960555, 'æ'), '̚', 'ʹ'))
                {
                    // EscapeText is applied only when a particular Input key is absent. When that
                    // key is present, AppendStatement's unescaped branch wraps the value in fixed
                    // pieces instead.
                    bool escape = this.state.Input.FindNodes(StringResolver.DecodeString(6L, null, 994169684, 4), true) == null;
                    this.AppendStatement(ResponseParser.DecodeStringFromTable(3, 851960553, 'Ó'), value, escape, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeString(991536593, '\u0087', 5), 'ɠ', 'Ȏ'))
                {
                    this.AppendStatement(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u000B', 278981270), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeString(15, 4, 675267098), '̧', '͉'))
                {
                    this.AppendStatement(StringResolver.DecodeString(10L, null, 994170559, 3), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(10, 1116042718, 2), 'ω', 'Χ'))
                {
                    this.AppendStatement(ResponseParser.DecodeStringFromTable(6, 851945139, 'Ö'), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079388860, 10, 7, 2L), 'ϑ', 'ο'))
                {
                    this.AppendStatement(MelmeTro.core.ConnectionOption.DecodeString(1, 1116041838, 3), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('â', 3, 1485111516, typeof(ExecuteProcedureCommand)), 'ź', 'Ĕ'))
                {
                    this.AppendStatement(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SchemaCollection), 7, 1094126776), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.DecodeString(991536466, 'S', 7), 'þ', '\u0090'))
                {
                    this.AppendStatement(MelmeTro.core.MIMEPart.DecodeString(null, 0, 'å', 278981627), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeString(4, 1, 675267193), '\u0092', 'ü'))
                {
                    this.AppendStatement(StringResolver.DecodeString(7L, null, 994125979, 2), value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(8, 333539426, 'A'), '\u0088', 'æ'))
                {
                    // This case ignores the stored value and writes a fixed value under a fixed
                    // name.
                    this.AppendStatement(ResponseParser.DecodeStringAlternate(7, 333539437, 'F'), ResponseParser.DecodeStringAlternate(0, 333539437, 'É'), (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, StringResolver.DecodeString(6L, null, 994125966, 2), 'ʗ', '˹'))
                {
                    // Five attributes are filled from fixed Input keys. AppendStatement leaves out
                    // each one whose value fails ConfigParser.IsValidName.
                    string[] attributeNames = new string[5];
                    attributeNames[0] = MelmeTro.core.ConnectionOption.DecodeString(12, 1116041976, 0);
                    attributeNames[1] = DaemonDataSourceFactory.ResolveName('Î', 0, 1485127749, typeof(nsoftware.IPWorks.ESSLFilter));
                    attributeNames[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(IPairWriter), 8, 1094181995);
                    attributeNames[3] = ReturnValueCommand.DecodeTableEntry(1079389076, 20, 8, 0L);
                    attributeNames[4] = ReturnValueCommand.DecodeTableEntry(1079457528, 25, 7, 13L);
                    string[] attributeValues = new string[5];
                    attributeValues[0] = this.state.Input.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(KeywordMarker), 1, 1094126752), false);
                    attributeValues[1] = this.state.Input.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock6228), 6, 1094126672), false);
                    attributeValues[2] = this.state.Input.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(NodeFactory.PairConverter), 4, 1094126657), false);
                    attributeValues[3] = this.state.Input.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEIPPortEvents), 2, 1094126710), false);
                    attributeValues[4] = this.state.Input.TryGetValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ChainLink), 5, 1094126611), false);
                    this.AppendStatement(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.MIRORELFeedFormatter), 1, 1094126648), ResponseParser.DecodeStringAlternate(7, 333513045, '£'), attributeNames, attributeValues);
                }
                else
                {
                    // Marking the name as unhandled lets the pattern cases after the branches try
                    // it.
                    handled = false;
                }
            }
            else
            {
                // Without IncludeData, these three names are written under their own name.
                if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(15, 1116043472, 3), 'ƒ', 'Ǽ')
                    || SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(5, 333539376, 'J'), '\u0382', 'Ϭ')
                    || SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079388665, 3, 3, 10L), 'ζ', 'Ϙ'))
                {
                    this.AppendStatement(name, value, (string[])null, (string[])null);
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('"', 3, 1485114254, typeof(NodeTreeWalker)), '&', 'H'))
                {
                    this.AppendStatement(name, value, (string[])null, (string[])null);
                    this.HasForeignKeys = true;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringFromTable(0, 851960554, ')'), 'ƫ', 'ǅ'))
                {
                    // Uses the same escape rule as the data branch. This case also sets
                    // IncludeHeader, which stops BuildScript's quoted-text and closing text
                    // blocks.
                    bool escape = this.state.Input.FindNodes(StringResolver.DecodeString(11L, null, 994169687, 7), true) == null;
                    this.AppendStatement(ResponseParser.DecodeStringFromTable(1, 851960555, 'B'), value, escape, (string[])null, (string[])null);
                    this.IncludeHeader = true;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(1, 333538066, 'x'), 'Œ', 'ļ'))
                {
                    string[] attributeNames = new string[1];
                    attributeNames[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnCatalog2), 4, 1094166575);
                    string[] attributeValues = new string[1];
                    attributeValues[0] = this.state.Input.TryGetValue(ResponseParser.DecodeStringFromTable(7, 851944997, 'À'), false);
                    // The statement is written only when its single attribute is found in Input.
                    // Otherwise the name writes nothing but still counts as handled.
                    if (attributeValues[0] != null)
                    {
                        this.AppendStatement(name, value, attributeNames, attributeValues);
                    }
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079388638, 9, 1, 8L), 'Õ', '»'))
                {
                    // Writes one statement for each stored value, with three attributes taken from
                    // parallel Input lists at the same index; a missing or shorter list gives null
                    // there. The statement name and value are fixed, so the stored values only set
                    // how many statements are written.
                    string[] attributeNames = new string[3];
                    attributeNames[0] = MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0004', 278969714);
                    attributeNames[1] = TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3_index_constraint), 3, 1094170404);
                    attributeNames[2] = TDS.Core.TDS_Token.DecodeCachedString(typeof(RowSetWriter), 8, 1094166563);
                    string[] attributeValues = new string[3];
                    JavaVector first = this.state.Input.FindNodes(ResponseParser.DecodeStringFromTable(4, 851945325, '\u001D'), false);
                    JavaVector second = this.state.Input.FindNodes(MelmeTro.Formatters.toitalic.DecodeString(991536363, '-', 2), false);
                    JavaVector third = this.state.Input.FindNodes(ResponseParser.DecodeStringAlternate(8, 333539368, '\u000E'), false);
                    for (int index = 0; index < values.Size(); index++)
                    {
                        attributeValues[0] = first != null && first.Size() > index ? (string)first.ElementAt(index) : null;
                        attributeValues[1] = second != null && second.Size() > index ? (string)second.ElementAt(index) : null;
                        attributeValues[2] = third != null && third.Size() > index ? (string)third.ElementAt(index) : null;
                        this.AppendStatement(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.modulus), 6, 1094126537), ResponseParser.DecodeStringAlternate(6, 333513044, ')'), attributeNames, attributeValues);
                    }
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(5, 1116032517, 7), 'ʙ', '˷'))
                {
                    string[] attributeNames = new string[1];
                    attributeNames[0] = StringResolver.DecodeString(15L, null, 994170521, 0);
                    string[] attributeValues = new string[1];
                    attributeValues[0] = this.state.Input.TryGetValue(MelmeTro.Formatters.toitalic.DecodeString(991536382, 'ã', 2), false);
                    // A missing attribute falls back to a fixed value. This case also sets
                    // HasIndexes, which stops BuildScript's hash statements.
                    if (attributeValues[0] == null)
                    {
                        attributeValues[0] = TDS.Core.TDS_Token.DecodeCachedString(typeof(DirListingRequest), 4, 1094166855);
                    }
                    this.AppendStatement(name, value, attributeNames, attributeValues);
                    this.HasIndexes = true;
                }
                else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(9, 1116042719, 3), '2', '\\'))
                {
                    // Written under a different fixed name from the one that matched.
                    this.AppendStatement(ResponseParser.DecodeStringFromTable(6, 851945139, 'Î'), value, (string[])null, (string[])null);
                }
                else
                {
                    handled = false;
                }
            }

            // Every matched case returns here, so names from either table never reach the pattern
            // cases below.
            if (handled)
            {
                return;
            }

            // First pattern: one statement per stored value under a fixed name, each with one
            // attribute from a parallel Input list at the same index.
            if (StringMatcher3.Matches<string, string>(name, StringResolver.DecodeString(12L, null, 994170418, 2), 'ά', 'ό'))
            {
                string[] attributeNames = new string[1];
                attributeNames[0] = MelmeTro.core.ConnectionOption.DecodeString(13, 1116041982, 6);
                string[] attributeValues = new string[1];
                JavaVector items = this.state.Input.FindNodes(TDS.Core.TDS_Token.DecodeCachedString(typeof(ResponseFactory), 2, 1094126643), false);
                for (int index = 0; index < values.Size(); index++)
                {
                    string item = (string)values.ElementAt(index);
                    attributeValues[0] = items != null && items.Size() > index ? (string)items.ElementAt(index) : null;
                    this.AppendStatement(StringResolver.DecodeString(1L, null, 994170418, 2), item, attributeNames, attributeValues);
                }
            }
            else if (StringMatcher3.Matches<string, string>(name, MelmeTro.Formatters.toitalic.DecodeString(991536135, 'í', 2), '̽', '͝'))
            {
                // Second pattern: five parallel Input lists supply optional sub-statements. For
                // the stored value at index i, a fixed piece opens the block. The value is written
                // as a statement, followed by one statement for each list with a non-null entry at
                // i, and a fixed piece closes the block. With values [a, b] and the first list
                // [x], index 0 writes a and x, and index 1 writes b alone.
                JavaVector firstValues = this.state.Input.FindNodes(DaemonDataSourceFactory.ResolveName('\u0013', 3, 1485111504, typeof(execmodel.StatementVisitor<,>)), false);
                JavaVector secondValues = this.state.Input.FindNodes(nsoftware.IPWorks.ECertMgr.DecodeString(2, 2, 675267181), false);
                JavaVector thirdValues = this.state.Input.FindNodes(ReturnValueCommand.DecodeTableEntry(1079389100, 20, 4, 0L), false);
                JavaVector fourthValues = this.state.Input.FindNodes(MelmeTro.Formatters.toitalic.DecodeString(991536146, '5', 3), false);
                JavaVector fifthValues = this.state.Input.FindNodes(ResponseParser.DecodeStringAlternate(6, 333539547, 'à'), false);
                for (int index = 0; index < values.Size(); index++)
                {
                    string item = (string)values.ElementAt(index);
                    string first = firstValues != null && firstValues.Size() > index ? (string)firstValues.ElementAt(index) : null;
                    string second = secondValues != null && secondValues.Size() > index ? (string)secondValues.ElementAt(index) : null;
                    string third = thirdValues != null && thirdValues.Size() > index ? (string)thirdValues.ElementAt(index) : null;
                    string fourth = fourthValues != null && fourthValues.Size() > index ? (string)fourthValues.ElementAt(index) : null;
                    string fifth = fifthValues != null && fifthValues.Size() > index ? (string)fifthValues.ElementAt(index) : null;
                    this.state.Body.Append(MelmeTro.Formatters.toitalic.DecodeString(991536166, '\u0082', 4));
                    this.AppendStatement(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeApi.BindParameterDelegate), 0, 1094166571), item, (string[])null, (string[])null);
                    if (first != null)
                    {
                        this.AppendStatement(DaemonDataSourceFactory.ResolveName('+', 0, 1485114253, typeof(StringResolver)), first, (string[])null, (string[])null);
                    }
                    if (second != null)
                    {
                        this.AppendStatement(MelmeTro.core.ConnectionOption.DecodeString(14, 1116043483, 8), second, (string[])null, (string[])null);
                    }
                    if (third != null)
                    {
                        this.AppendStatement(ResponseParser.DecodeStringFromTable(1, 851944908, 'W'), third, (string[])null, (string[])null);
                    }
                    if (fourth != null)
                    {
                        this.AppendStatement(ResponseParser.DecodeStringAlternate(3, 333539543, 'F'), fourth, (string[])null, (string[])null);
                    }
                    if (fifth != null)
                    {
                        this.AppendStatement(ResponseParser.DecodeStringFromTable(3, 851960553, 'ù'), fifth, (string[])null, (string[])null);
                    }
                    this.state.Body.Append(nsoftware.IPWorks.ECertMgr.DecodeString(2, 5, 675267225));
                }
            }
        }

        /// <summary>
        /// Common writer for one statement. It starts with a fixed opener and the name, then adds a
        /// name and value pair for each attribute whose value passes ConfigParser.IsValidName. If
        /// the value equals one fixed string, a short fixed ending follows. Otherwise a separator,
        /// the value and a closer with the name follow. attributeValues must be at least as long as
        /// attributeNames, and both may be null together.
        /// </summary>
        private void AppendStatement(string name, string value, bool escape, string[] attributeNames, string[] attributeValues)
        {
            // Escaping happens before the comparison below, so the special fixed value is matched
            // against the value after EscapeText.
            if (escape)
            {
                value = ConfigParser.EscapeText(value);
            }

            string text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(10, 1, 675264704), name, 393, 415);
            if (attributeNames != null)
            {
                for (int index = 0; index < attributeNames.Length; index++)
                {
                    // An attribute whose value fails the check is left out completely, name
                    // included.
                    if (!ConfigParser.IsValidName(attributeValues[index]))
                    {
                        continue;
                    }

                    string[] parts = new string[6];
                    parts[0] = text;
                    parts[1] = ReturnValueCommand.DecodeTableEntry(1079453775, 25, 8, 12L);
                    parts[2] = attributeNames[index];
                    parts[3] = ResponseParser.DecodeStringFromTable(2, 851954672, 'Á');
                    parts[4] = attributeValues[index];
                    parts[5] = StringResolver.DecodeString(7L, null, 994163262, 8);
                    text = (string)nsoftware.IPWorksSSH.ESExec.JoinAll(parts, 455, 484);
                }
            }

            // For the special value, the statement ends with a fixed piece that carries neither
            // the value nor the closing name.
            if (SmpSessionTable.KeysEqual<string, string>(value, ResponseParser.DecodeStringAlternate(1, 333513043, '\u009C'), '4', 'Z'))
            {
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079500423, 28, 5, 12L), 82, 68);
            }
            else
            {
                text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataChannel), 4, 1094168031), 851, 837);
                if (escape)
                {
                    text = (string)QueryPreparationStatement.ConcatenateValues<string, string>(text, value, 680, 702);
                }
                else
                {
                    // An unescaped value is wrapped between two fixed pieces by the MINUTE.Concat
                    // helper instead of being inserted directly.
                    text = (string)EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(text, nsoftware.IPWorks.ECertMgr.DecodeString(0, 1, 675267202), value, MelmeTro.core.ConnectionOption.DecodeString(2, 1116041953, 0), 'ʄ', 'ʘ');
                }
                // The closing part repeats the name, so the opening and closing of a statement
                // carry the same name.
                text = text + ReturnValueCommand.DecodeTableEntry(1079453575, 14, 4, 13L) + name + StringResolver.DecodeString(8L, null, 994165825, 2);
            }

            this.state.Body.Append(text);
        }

        /// <summary>
        /// Shorthand that always runs the value through EscapeText. Only the quoted-text block and
        /// two lookup-dependent AppendEntry cases choose the escape flag themselves.
        /// </summary>
        private void AppendStatement(string name, string value, string[] attributeNames, string[] attributeValues)
        {
            this.AppendStatement(name, value, true, attributeNames, attributeValues);
        }

        /// <summary>
        /// Resets Body, runs BuildScript and builds the result in a separate buffer. Outside data
        /// mode this is a mode-dependent opening, one line per declaration in Variables, two extra
        /// pieces when IsSilent and IsVerbose are both set, and a fixed piece. The body and a
        /// mode-dependent closing follow. Only Body is reset here, so Text, Variables, Output and
        /// the flags set during building carry over into any later call.
        /// </summary>
        public string GetScript()
        {
            this.state.Body = new ByteBuffer();
            ByteBuffer script = new ByteBuffer();
            this.BuildScript();
            if (!this.IncludeData)
            {
                if (!this.IsLegacyMode)
                {
                    script.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlCallSPStatement), 1, 1094187612));
                }
                else
                {
                    script.Append(MelmeTro.core.ConnectionOption.DecodeString(14, 1116041967, 6));
                }

                // Each stored declaration gets a fixed prefix and is written in the order in which
                // the table's key enumeration returns it.
                JavaEnumeration keys = this.state.Variables.Keys() as JavaEnumeration;
                while (keys.HasMoreElements())
                {
                    string declaration = (string)this.state.Variables.Get((string)keys.NextElement());
                    script.Append((string)QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079453775, 25, 8, 8L), declaration, 742, 752));
                }

                if (this.IsSilent && this.IsVerbose)
                {
                    script.Append(MelmeTro.Formatters.toitalic.DecodeString(991536219, 'Ú', 0));
                    script.Append(MelmeTro.core.MIMEPart.DecodeString(null, 2, '\u008A', 278981917));
                }
                script.Append(StringResolver.DecodeString(1L, null, 994165829, 6));
            }

            // The body is appended in data mode as well, and there it is the whole result.
            script.Append(this.state.Body);
            if (!this.IncludeData)
            {
                if (!this.IsLegacyMode)
                {
                    script.Append(ResponseParser.DecodeStringAlternate(3, 333539561, 'Æ'));
                }
                else
                {
                    script.Append(ResponseParser.DecodeStringAlternate(6, 333539577, '7'));
                }
            }

            // The assembled buffer is converted to a string through ObjectHelper.ToText.
            return ObjectHelper.ToText<object>(script, 564, 'ȃ') as string;
        }

        /// <summary>
        /// Returns the parameter's DbParameter.SourceColumn, the name of the source column that the
        /// parameter maps to.
        /// </summary>
        internal static string GetSourceColumnName<T0>(T0 parameter, char first, short second) where T0 : DbParameter
        {
            return parameter.SourceColumn;
        }

        /// <summary>
        /// Mutable record for one parse pass: a delimiter, a buffer, a quoted flag and the
        /// collected values. The empty constructor leaves all four fields at their defaults: '\0',
        /// null, false and null.
        /// </summary>
        internal sealed class ParseState
        {
            internal char Delimiter;
            internal ByteBuffer Buffer;
            internal bool IsQuoted;
            internal JavaVector Values;

            internal ParseState()
            {
            }
        }
    }
}

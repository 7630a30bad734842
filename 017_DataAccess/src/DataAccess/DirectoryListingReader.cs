/*
 * Turns a streamed XML response into calls on a WebdavClient. AppendText feeds characters to the
 * base class, and the Forward overrides here receive its element, prefix-mapping, entity and text
 * callbacks. Those overrides step a nesting level in state.Ⴐ from 0 to 4 by matching each
 * element's namespace URI plus local name, and they skip unmatched subtrees by counting depth
 * until the subtree closes. At level 4 each direct child either fills one of five buffers that
 * FireDirList reports, or, when the client's IsTransferring2 is false, becomes a new client entry
 * built from its attributes, local name, namespace and inner raw text.
 */
using System;
using System.Collections;

namespace DataAccess
{
    internal sealed partial class DirectoryListingReader : FileTransfer
    {
        /// <summary>
        /// Collects the text of the capturing level-2 child. It is recreated when level 2 is
        /// entered, handed to NotifyResourceProperties or FireDirList, and set to null when level 2
        /// ends.
        /// </summary>
        private TextBuffer resourceUri;
        /// <summary>
        /// secondValue, thirdValue and fifthValue, together with state.bqc and state.Ⴓ, are the
        /// five buffers a level-4 child fills when IsTransferring2 is set; each is replaced by a
        /// fresh buffer after every level-3 section ends.
        /// </summary>
        private TextBuffer secondValue;
        private TextBuffer thirdValue;
        private TextBuffer fifthValue;
        /// <summary>
        /// Counts open elements being skipped at levels 0 to 3; while it is above zero there, the
        /// start and end handlers only adjust it. At level 4 it counts nesting below the level-4
        /// element instead, so 1 means inside a direct child.
        /// </summary>
        private int depth;

        /// <summary>
        /// The buffer that ForwardCharacters and ForwardSpecialSection append to; null discards
        /// text. Every start tag clears it first, so only text directly inside a chosen element is
        /// kept.
        /// </summary>
        private TextBuffer currentText;
        /// <summary>
        /// A copy of every character received while a level-4 child is open and IsTransferring2 is
        /// false, starting with a rebuilt opening tag; it is null outside that span.
        /// </summary>
        private TextBuffer rawXml;

        /// <summary>
        /// prefixes and namespaceUris are parallel lists: the item at an index in one pairs with
        /// the item at the same index in the other, so every add, overwrite and removal below
        /// touches both.
        /// </summary>
        private ItemList prefixes;
        private ItemList namespaceUris;
        /// <summary>
        /// A snapshot of Context taken by BuildNamespaceDeclarations, which is read and then
        /// cleared when a level-4 child ends.
        /// </summary>
        private ItemList savedAttributes;

        private MelmeTro.FileOps.ListDir.Ⴃ state;

        /// <summary>
        /// Runs once before the first instance is created or any static member is used, so
        /// RegisterResourceResolver has been called before any parsing starts.
        /// </summary>
        static DirectoryListingReader()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Passes null and query to the base and starts at level 0 with state.Ⴗ at -1 (no recorded
        /// entry index) and state.Ⴅ false. It keeps the client for all later callbacks; rawXml,
        /// currentText and state.Ⴈ stay null until a matching element opens.
        /// </summary>
        internal DirectoryListingReader(WebdavClient inline,object query):base(null,query) 		
        {
            state = new MelmeTro.FileOps.ListDir.Ⴃ();

            resourceUri = new TextBuffer();
            state.Ⴀ = new TextBuffer() as TextBuffer;
            state.Ⴍ = new TextBuffer() as TextBuffer;
            state.bqc = new TextBuffer() as TextBuffer;
            secondValue = new TextBuffer();
            thirdValue = new TextBuffer();
            state.Ⴓ = new TextBuffer() as TextBuffer;
            fifthValue = new TextBuffer();
            state.Ⴅ = false;
            state.Ⴐ = 0;
            state.Ⴗ = -1;
            prefixes = new ItemList();
            namespaceUris = new ItemList();
            savedAttributes = new ItemList();
            state.Ⴄ = inline as WebdavClient;
            SetFlags(false);
            SetAborted(true);
        }

        /// <summary>
        /// Each character is copied into rawXml and state.Ⴈ before the base receives it, so while
        /// those buffers exist they hold exactly the characters passed in.
        /// </summary>
        public override void AppendText(string data)
        {
            // Returns without feeding anything when data is null or when ParseOrLength yields 0
            // for it.
            if (data == null || execmodel.ExistsExecutor.ParseOrLength<string>(data, 'š', 'ŕ') == 0)
                return;

            for (int pos = 0; pos < data.Length; pos++)
            {
                char ch = EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(data, pos, 'ş', 305);
                if (rawXml != null)
                    rawXml.Append(ch);
                if (state.Ⴈ != null)
                    state.Ⴈ.WriteInt((int)ch);
                // Each call forwards a one-character substring, from pos to pos + 1.
                base.AppendText(StringDecoder.Substring(data, pos, pos + 1));
            }
        }

        /// <summary>
        /// Builds the text for a rebuilt opening tag: one token-wrapped pair for each prefix
        /// mapping in scope, then one pair per entry of Context. A failing prefix pair is skipped
        /// silently, while an AppException from an attribute goes to AssignError and the loop
        /// continues.
        /// </summary>
        private string BuildNamespaceDeclarations()
        {
            TextBuffer result = new TextBuffer();
            for (int index = 0; index < prefixes.CountItems(); index++)
            {
                try
                {
                    result.Append(ReturnValueCommand.DecodeTableEntry(1079453631, 9, 7, 4L)).Append((string)prefixes.GetItem(index)).Append(ResponseParser.DecodeStringFromTable(0, 851954674, 'Î')).Append((string)namespaceUris.GetItem(index)).Append(StringResolver.DecodeString(0L, null, 994163248, 6));
                }
                catch (Exception)
                {
                }
            }
            for (int index = 0; index < Context.CountItems(); index++)
            {
                ConnectionEntry3 attribute = (ConnectionEntry3)Context.GetItem(index);
                try
                {
                    result.Append(attribute.GetCrLf()).Append(ResponseParser.DecodeStringFromTable(3, 851954673, '\u009B')).Append(attribute.GetOsMajorVersion()).Append(StringResolver.DecodeString(5L, null, 994163251, 5));
                }
                catch (AppException ex)
                {
                    AssignError(ex);
                }
            }
            // Replaces savedAttributes with a copy of Context on every call, so it holds the
            // attributes seen at the most recent call of this method.
            savedAttributes = (ItemList)StringHelpers.CloneList<ArrayList>(Context, 632, 629);
            return result.ToText();
        }

        /// <summary>
        /// Advances the level when an element matches the name expected at the current level; any
        /// other element is counted into depth so that its whole subtree is ignored.
        /// </summary>
        public override void ForwardStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            // Cleared on every start, so text that follows the start of a nested element is not
            // added to the enclosing element's buffer.
            currentText = null;
            // Level 4 is excluded because there depth tracks the children being processed rather
            // than a skipped subtree.
            if (depth > 0 && state.Ⴐ != 4)
            {
                depth++;
                return;
            }

            // The match key is namespaceUri followed directly by localName; the prefix in
            // qualifiedName plays no part.
            string name = (string)QueryPreparationStatement.ConcatenateValues<string, string>(namespaceUri, localName, 870, 880);

            switch (state.Ⴐ)
            {
                case 0:
                    if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(3, 333561789, 'Z'), '.', '@'))
                        state.Ⴐ = 1;
                    else
                        depth++;
                    break;
                case 1:
                    if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('\u001F', 4, 1485152829, typeof(ObjectMetadata)), '̰', '͞'))
                    {
                        // Entering level 2 clears the client's entries and starts state.Ⴈ with an
                        // opening tag rebuilt from qualifiedName and the current declarations;
                        // AppendText then adds every later character.
                        state.Ⴐ = 2;
                        state.Ⴄ.ClearEntries();
                        state.Ⴈ = new ByteBuffer7();
                        resourceUri = new TextBuffer();
                        state.Ⴈ.WriteText(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675264708)).WriteText(qualifiedName).WriteText(BuildNamespaceDeclarations()).WriteText(TDS.Core.TDS_Token.DecodeCachedString(typeof(TlsSocketWriter), 5, 1094168030));
                    }
                    else
                        depth++;
                    break;
                case 2:
                    if (SmpSessionTable.KeysEqual<string, string>(name, ResponseParser.DecodeStringAlternate(8, 333561764, 'Û'), 'ɼ', 'Ȓ'))
                    {
                        // Capturing children also raise depth, so their end tag is absorbed by the
                        // skip branch of ForwardEndElement and never reaches its switch.
                        currentText = resourceUri;
                        depth++;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryStatementBase), 3, 1094145758), 'ĥ', 'ŋ'))
                    {
                        state.Ⴐ = 3;
                        // Recording the entry count marks the first entry that this level-3
                        // section's children will add, so the end of level 3 can update only those
                        // entries.
                        state.Ⴗ = state.Ⴄ.GetEntryCount();
                        state.Ⴀ = new TextBuffer();
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(2, 1116072648, 4), 'ğ', 'ű'))
                    {
                        currentText = state.Ⴍ;
                        depth++;
                    }
                    else
                        depth++;
                    break;
                case 3:
                    // At level 3 one child's text goes to state.Ⴀ, and another child moves to
                    // level 4 without raising depth; everything else is skipped.
                    if (SmpSessionTable.KeysEqual<string, string>(name, DaemonDataSourceFactory.ResolveName('Ý', 3, 1485152811, typeof(MelmeTro.core.IStateItem)), '$', 'J'))
                    {
                        currentText = state.Ⴀ;
                        depth++;
                    }
                    else if (SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IENetClockEvents), 0, 1094145742), 'ʥ', 'ˋ'))
                        state.Ⴐ = 4;
                    else
                        depth++;
                    break;
                case 4:
                    // depth 0 here means the element is a direct child of the level-4 element.
                    if (depth == 0)
                    {
                        if (!state.Ⴄ.IsTransferring2)
                        {
                            // Without IsTransferring2, each direct child starts a fresh rawXml
                            // holding a rebuilt opening tag whose closing token depends on
                            // isEmpty.
                            rawXml = new TextBuffer();
                            rawXml.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675264706)).Append(qualifiedName).Append(BuildNamespaceDeclarations()).Append(isEmpty ? ReturnValueCommand.DecodeTableEntry(1079500416, 25, 2, 1L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(PlainByteBuffer), 7, 1094168028));
                        }
                        else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'ð', 278947713), '\u001B', 'u')
                            || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991502452, 'º', 4), 'ʽ', '˓')
                            || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0010', 278947729), 'y', '\u0017')
                            || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991504280, 'ß', 3), '\u0380', 'Ϯ')
                            || SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'e', 278947832), 'ʸ', '˖'))
                        {
                            currentText = new TextBuffer();
                        }
                    }
                    // depth rises for every start at level 4, so a direct child sits at depth 1
                    // and its children at depth 2.
                    depth++;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes the current level, hands the collected values to the client and resets the
        /// buffers; inside skipped subtrees it only lowers depth.
        /// </summary>
        public override void ForwardEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (depth > 0 && state.Ⴐ != 4)
            {
                depth--;
                return;
            }

            switch (state.Ⴐ)
            {
                case 1:
                    // Ending level 1 returns to level 0, so a later matching element can start
                    // another pass.
                    state.Ⴐ = 0;
                    break;
                case 2:
                    state.Ⴐ = 1;
                    // The resource is reported only when IsTransferring2 is false, with the
                    // captured resourceUri text and the full character copy in state.Ⴈ. Both are
                    // then dropped, which stops AppendText from copying.
                    if (!state.Ⴄ.IsTransferring2)
                        state.Ⴄ.NotifyResourceProperties(resourceUri.ToText(), state.Ⴈ.ToText());
                    resourceUri = null;
                    state.Ⴈ = null;
                    break;
                case 3:
                    state.Ⴐ = 2;
                    if (!state.Ⴄ.IsTransferring2)
                    {
                        try
                        {
                            // state.Ⴀ is split into a code, the second token, and a status text,
                            // the rest of the line.
                            string statusCode = ReadQuery(state.Ⴀ.ToText());
                            string statusText = TryReadQuery(state.Ⴀ.ToText());
                            // When the code differs from a decoded value and state.Ⴍ holds text,
                            // ConcatOrReplace combines the status text with that text.
                            if (!SmpSessionTable.KeysEqual<string, string>(statusCode, DaemonDataSourceFactory.ResolveName('\u001F', 6, 1485127371, typeof(MelmeTro.core.HTTPReceiver)), '˚', 'ʴ') && state.Ⴍ.GetLength() > 0)
                                statusText = (string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(statusText, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u001B', 278957395), state.Ⴍ.ToText(), 'ɧ', 525);
                            // Applies the status to entries from index state.Ⴗ up to the current
                            // count. For example, with 3 entries when level 3 began and 5 now,
                            // entries 3 and 4 get it; with Ⴗ at -1 or an empty state.Ⴀ, no entry
                            // is touched.
                            if (state.Ⴗ > -1 && state.Ⴀ.GetLength() > 0)
                            {
                                for (int index = state.Ⴗ; index < state.Ⴄ.GetEntryCount(); index++)
                                    state.Ⴄ.GetEntry(index).ႠႤ(statusText);
                            }
                        }
                        catch (AppException)
                        {
                        }
                    }
                    else
                    {
                        // With IsTransferring2, one FireDirList call reports the section with the
                        // five buffers and the flag.
                        state.Ⴄ.FireDirList(resourceUri.ToText(), state.bqc.ToText(), secondValue.ToText(), thirdValue.ToText(), state.Ⴓ.ToText(), fifthValue.ToText(), state.Ⴅ);
                    }
                    // Runs in both branches, so values from one section never carry into the next.
                    state.bqc = new TextBuffer();
                    secondValue = new TextBuffer();
                    thirdValue = new TextBuffer();
                    state.Ⴓ = new TextBuffer();
                    fifthValue = new TextBuffer();
                    state.Ⴅ = false;
                    state.Ⴗ = -1;
                    state.Ⴀ = new TextBuffer();
                    break;
                case 4:
                    // depth 0 on an end tag at level 4 means the level-4 element itself is
                    // closing.
                    if (depth == 0)
                    {
                        state.Ⴐ = 3;
                        break;
                    }
                    depth--;
                    if (depth != 0)
                    {
                        // Closing an element two levels below the level-4 element sets state.Ⴅ
                        // when its plain concatenated name equals this value. For example: child
                        // start gives depth 1, grandchild start gives 2, and the grandchild end
                        // brings depth back to 1 and runs the test.
                        if (depth == 1 && state.Ⴄ.IsTransferring2 && (namespaceUri + localName).Equals(ResponseParser.DecodeStringFromTable(3, 851903416, '\u0003')))
                            state.Ⴅ = true;
                        break;
                    }

                    // depth has just returned to 0, so a direct child is closing.
                    string name = (string)QueryPreparationStatement.ConcatenateValues<string, string>(namespaceUri, localName, 735, 713);
                    try
                    {
                        if (state.Ⴄ.IsTransferring2)
                        {
                            if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '«', 278947718), '˭', 'ʃ'))
                                state.bqc = currentText;
                            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991502456, 'å', 8), 'ͼ', '̒'))
                                secondValue = currentText;
                            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¸', 278947735), 'ɕ', 'Ȼ'))
                                thirdValue = currentText;
                            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.Formatters.toitalic.Ⴃ(991504275, '¡', 8), '\u000B', 'e'))
                                state.Ⴓ = currentText;
                            else if (SmpSessionTable.KeysEqual<string, string>(name, MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'w', 278947825), '\r', 'c'))
                                fifthValue = currentText;
                        }
                        else
                        {
                            // A new client entry is made by growing the entries to entryIndex + 1
                            // and taking index entryIndex, the new last slot.
                            int entryIndex = state.Ⴄ.GetEntryCount();
                            state.Ⴄ.FillEntries(entryIndex + 1);
                            object record = state.Ⴄ.GetEntry(entryIndex);
                            CursorStateHolder entry = (CursorStateHolder)record;

                            // The attribute text starts from a decoded seed and adds a separator
                            // before every item after the first, then three attribute values
                            // joined by tokens. savedAttributes is emptied afterwards so the next
                            // child cannot reuse it.
                            string attributes = ResponseParser.DecodeStringAlternate(1, 333513043, 'o');
                            for (int index = 0; index < savedAttributes.CountItems(); index++)
                            {
                                if (index > 0)
                                    attributes = (string)QueryPreparationStatement.ConcatenateValues<string, string>(attributes, ReturnValueCommand.DecodeTableEntry(1079453766, 13, 1, 13L), 48, 38);
                                ConnectionEntry3 attribute = (ConnectionEntry3)savedAttributes.GetValueAt(index);
                                string[] parts = new string[7];
                                parts[0] = attributes;
                                parts[1] = attribute.GetQuoteString();
                                parts[2] = ResponseParser.DecodeStringFromTable(6, 851956688, 'I');
                                parts[3] = attribute.GetCrLf();
                                parts[4] = ResponseParser.DecodeStringFromTable(2, 851954672, 'G');
                                parts[5] = attribute.GetOsMajorVersion();
                                parts[6] = StringResolver.DecodeString(8L, null, 994163249, 7);
                                attributes = (string)nsoftware.IPWorksSSH.ESExec.ConcatValues(parts, 955, 920);
                            }
                            NextMonthRange2.ClearList<ArrayList>(savedAttributes, 'Ϣ', 915);

                            string prefix;
                            // The prefix is the part of qualifiedName before the first decoded
                            // marker, or a decoded default when the marker is absent;
                            // LookupNamespace turns it into the URI given to the entry.
                            if (IndexEncoder.IndexOfSequence<string, string>(qualifiedName, ResponseParser.DecodeStringFromTable(2, 851956692, '}'), 376, 359) >= 0)
                                prefix = StringDecoder.Substring(qualifiedName, 0, IndexEncoder.IndexOfSequence<string, string>(qualifiedName, ResponseParser.DecodeStringFromTable(3, 851956693, '\''), 1008, 1007));
                            else
                                prefix = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0084');

                            entry.ႠႣ(attributes);
                            entry.ႠႭ(localName);
                            entry.ႠႨ(LookupNamespace(prefix));

                            // The inner text lies after the first occurrence of one marker and
                            // before the last occurrence of the marker that opened the rebuilt
                            // tag. A failed first search (-1) gives start 0, and the check then
                            // skips the call, as it also does when end is not past start.
                            string text = rawXml.ToText();
                            int start = IndexEncoder.IndexOfSequence<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(CloneTableHandler), 0, 1094168027), 8, 23) + 1;
                            int end = BufferEncoder.FindLastIndex<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675264706), 558, 525);
                            if (start > 0 && end > start)
                                entry.ႠႷ(StringDecoder.Substring(text, start, end));
                        }
                        // This line is reached only when nothing above threw an AppException.
                        rawXml = null;
                    }
                    catch (AppException)
                    {
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves an entity reference into output. Five names map to fixed decoded replacements,
        /// and a name accepted by StringMatcher3.Matches is parsed from its second character onward
        /// and appended as one char; a parse failure is ignored.
        /// </summary>
        public override void ForwardEvalEntity(string entityName, TextBuffer output)
        {
            output.Truncate(0);
            if (SmpSessionTable.KeysEqual<string, string>(entityName, StringResolver.DecodeString(2L, null, 994162523, 0), 'Ɉ', 'Ȧ'))
            {
                output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 7, 675264710));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(entityName, ResponseParser.DecodeStringAlternate(8, 333519574, 'ê'), '̒', 'ͼ'))
            {
                output.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(GzipCompressor), 5, 1094168030));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(entityName, ResponseParser.DecodeStringFromTable(4, 851953669, 'o'), 'Č', 'Ţ'))
            {
                output.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Labels), 8, 1094166783));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(entityName, MelmeTro.core.ConnectionOption.DecodeString(10, 1116021925, 3), 'Z', '4'))
            {
                output.Append(StringResolver.DecodeString(14L, null, 994161535, 7));
            }
            else if (SmpSessionTable.KeysEqual<string, string>(entityName, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'e', 278968287), 'ɻ', 'ȕ'))
            {
                output.Append(StringResolver.DecodeString(11L, null, 994163249, 7));
            }
            else if (StringMatcher3.Matches<string, string>(entityName, ReturnValueCommand.DecodeTableEntry(1079453601, 17, 3, 7L), '\u0019', 'y'))
            {
                try
                {
                    char ch = (char)execmodel.ExistsExecutor.ParseOrLength<string>(StringDecoder.SubstringFrom(entityName, 1), 'ǩ', 'ǜ');
                    output.Append(ch);
                }
                catch (Exception)
                {
                }
            }
            // Anything still unresolved is written back as entityName wrapped in two decoded
            // tokens, so output is never left empty.
            if (output.GetLength() == 0)
                output.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ENNTP), 1, 1094166774) + entityName + ReturnValueCommand.DecodeTableEntry(1079453874, 26, 3, 9L));
        }

        /// <summary>
        /// Searches the client's headers in insertion order and returns the first value of the
        /// first header whose second value equals prefix, or a decoded fallback when none matches.
        /// </summary>
        private string LookupNamespace(string prefix)
        {
            for (int index = 0; index < state.Ⴄ.GetHeaders().CountItems(); index++)
            {
                CellReader header = (CellReader)state.Ⴄ.GetHeaders().GetValueAt(index);
                if (SmpSessionTable.KeysEqual<string, string>(header.GetSecondValue(), prefix, 'Ɣ', 'Ǻ'))
                    return header.GetFirstValue();
            }
            return ResponseParser.DecodeStringAlternate(8, 333513050, '\u0096');
        }

        /// <summary>
        /// Returns the second token read from statusLine and discards the first; any exception
        /// yields a decoded fallback.
        /// </summary>
        protected internal string ReadQuery(string statusLine)
        {
            string result;
            try
            {
                StringResultCursor cursor = new StringResultCursor(statusLine);
                cursor.ReadToken();
                result = cursor.ReadToken();
            }
            catch (Exception)
            {
                result = DaemonDataSourceFactory.ResolveName('\u009E', 4, 1485127369, typeof(DescriptorHolder));
            }
            return result;
        }

        /// <summary>
        /// Returns the rest of statusLine after the code. The start is the first occurrence of the
        /// second token, offset by ParseOrLength of that token, plus one more character; any
        /// exception yields a decoded fallback.
        /// </summary>
        protected internal string TryReadQuery(string statusLine)
        {
            string result;
            try
            {
                StringResultCursor cursor = new StringResultCursor(statusLine);
                cursor.ReadToken();
                string code = cursor.ReadToken();
                int start = IndexEncoder.IndexOfSequence<string, string>(statusLine, code, 656, 655) + execmodel.ExistsExecutor.ParseOrLength<string>(code, 'ʧ', 'ʓ');
                result = StringDecoder.SubstringFrom(statusLine, start + 1);
            }
            catch (Exception)
            {
                result = ReturnValueCommand.DecodeTableEntry(1079453168, 2, 3, 4L);
            }
            return result;
        }

        /// <summary>
        /// Records a prefix mapping in two places: in the client's headers, once per URI for the
        /// whole parse, and in the local parallel lists used to rebuild opening tags.
        /// </summary>
        public override void ForwardStartPrefixMapping(string prefix, string uri)
        {
            ItemList headers = state.Ⴄ.GetHeaders();
            bool known = false;
            // The loop visits every header even after a match; only the flag is used.
            for (int index = 0; index < headers.CountItems(); index++)
            {
                if (SmpSessionTable.KeysEqual<string, string>(((CellReader)headers.GetValueAt(index)).ႥႠႠ(), uri, '˶', 'ʘ'))
                    known = true;
            }
            if (!known)
                MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(state.Ⴄ.GetHeaders(), new CellReader(uri, prefix), 269, 316);

            // A prefix that is already mapped has its URI overwritten in place, keeping one entry
            // per prefix; otherwise both lists grow together.
            int position = SqlBulkDeleter.FindIndexInList<object, ArrayList>(prefixes, prefix, ' ', 120);
            if (position >= 0)
            {
                namespaceUris.SetItem(uri, position);
                return;
            }
            prefixes.AppendItem(prefix);
            namespaceUris.AppendItem(uri);
        }

        /// <summary>
        /// Removes the prefix and its URI at the same index so the lists stay aligned, and ignores
        /// an unknown prefix. The client's headers keep the mapping.
        /// </summary>
        public override void ForwardEndPrefixMapping(string prefix)
        {
            int position = SqlBulkDeleter.FindIndexInList<object, ArrayList>(prefixes, prefix, '\u008B', 211);
            if (position > -1)
            {
                prefixes.RemoveIndex(position);
                namespaceUris.RemoveIndex(position);
            }
        }

        /// <summary>
        /// Text goes only to the buffer chosen by the last start tag; with none chosen, it is
        /// dropped.
        /// </summary>
        public override void ForwardCharacters(string text)
        {
            if (currentText != null)
                currentText.Append(text);
        }

        /// <summary>
        /// Only special sections whose kind equals a decoded value add text, and only to an active
        /// buffer.
        /// </summary>
        public override void ForwardSpecialSection(string kind, string text)
        {
            if (currentText != null && SmpSessionTable.KeysEqual<string, string>(kind, StringResolver.DecodeString(15L, null, 994165591, 0), '͵', '̛'))
                currentText.Append(text);
        }
    }
}

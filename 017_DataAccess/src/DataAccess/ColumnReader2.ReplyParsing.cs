/*
 * Turns reply text, either base.DecodedText or a passed string, into values on this.state, raised
 * events, joined strings and ItemList objects, with SqlArgumentParser reading tokens strictly in
 * order. SplitIntoPairs fills this.state.Hosts as a flat array where each key sits at an even
 * index and its value at the next odd index. FindNamedValue and LookupPairValue only read that
 * array, so they see nothing until SplitIntoPairs has run. NormalizeValue and ParseItemList split
 * a string into clauses and turn each one into a ConnectionOptions2 through BuildNodeFromText.
 */
using System;

namespace DataAccess
{
    internal sealed partial class ColumnReader2 : SocketTransfer
    {
        private void ReadSettings()
        {
            // The first token is skipped, and the next two are read as a keyword and a value.
            object obj1 = new SqlArgumentParser(base.DecodedText);
            ((SqlArgumentParser)obj1).ReadText();
            string keyword = ((SqlArgumentParser)obj1).ReadText();
            string value = ((SqlArgumentParser)obj1).ReadText();
            if(StringDecoder.EqualsIgnoreCase(keyword, TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlQueryNormalizer.ColumnExpander.TableMatcher), 8, 1094141022)))
            {
                this.state.UserName = value;
                return;
            }
            // From here the decoded string is matched against the second token, and the number is
            // parsed from the first token.
            if(StringDecoder.EqualsIgnoreCase(value, MelmeTro.Formatters.toitalic.Ⴃ(991534060, 'K', 8)))
            {
                this.state.Timeout = this.ParseIntOrZero(keyword);
                return;
            }
            if(StringDecoder.EqualsIgnoreCase(value, ReturnValueCommand.DecodeTableEntry(1079328165, 25, 3, 11L)))
            {
                this.Count = this.ParseIntOrZero(keyword);
                return;
            }
            // Any keyword that matches none of the four checks leaves the state unchanged.
            if(!StringDecoder.EqualsIgnoreCase(keyword, ReturnValueCommand.DecodeTableEntry(1079453172, 12, 7, 7L)))
            {
                return;
            }
            // The marker is searched for in a lowered copy of the text, but the slice is cut from
            // the original text, so positions must match between the two.
            int int_ = IndexEncoder.IndexOfSequence<string, string>(StringCleaner.ToLower<string>(base.DecodedText, 'Ș', 'Ȃ'), MelmeTro.Formatters.toitalic.Ⴃ(991505097, '"', 6), 474, 453);
            if(int_ == -1)
            {
                return;
            }
            // Moves the start index forward by the ParseOrLength result, so the slice begins after
            // the marker.
            int_ += execmodel.ExistsExecutor.ParseOrLength<string>(MelmeTro.Formatters.toitalic.Ⴃ(991505097, 'k', 6), 'w', 'C');
            // The end marker is searched for from the new start index onward, so an earlier match
            // cannot end the slice.
            int int_2 = FormulaAliasRewriter.IndexOfFrom<string, string>(base.DecodedText, StringResolver.DecodeString(6L, null, 994157583, 2), int_, 890, 775);
            if(int_2 == -1)
            {
                return;
            }
            this.state.Domain = StringDecoder.Substring(base.DecodedText, int_, int_2).Trim();
        }

        private void StoreParsedPairs()
        {
            object obj;
            // Each pass builds a fresh parser over base.DecodedText as it stands after that
            // ValidateHeader call, and it raises one event per pass.
            while(this.ValidateHeader())
            {
                obj = new SqlArgumentParser(base.DecodedText);
                ((SqlArgumentParser)obj).ReadText();
                ((SqlArgumentParser)obj).ReadText();
                string flags = (obj as SqlArgumentParser).ReadText();
                string delimiter = ((SqlArgumentParser)obj).ReadText();
                // The fifth token goes through SendCommand before it is used as the name, while
                // the two tokens before it are passed on unchanged.
                object name = this.SendCommand(((SqlArgumentParser)obj).ReadText());
                this.RaiseMailboxList(name as string, delimiter, flags);
            }
        }

        private void SplitIntoPairs(string str)
        {
            bool flag1;
            if(StringDecoder.IsNullOrEmpty(str))
            {
                flag1 = false;
            }
            else
            {
                flag1 = EvdeFen.Functions.ACOS.Contains<string, string>(str, ResponseParser.DecodeStringAlternate(8, 333513755, '%'), 'φ', 946);
            }
            // An empty string, or one without the separator, clears this.state.Hosts instead of
            // leaving the old pairs in place.
            if(!flag1)
            {
                this.state.Hosts = null;
                return;
            }
            string[] pairs = StringDecoder.SplitString(str, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 0, 675265674), true, false);
            // Each pair takes two slots, so 3 pairs give 6 slots and pair i uses slots 2i and
            // 2i+1.
            this.state.Hosts = new string[pairs.Length * 2];
            for(int num1 = 0; num1 < pairs.Length; num1++)
            {
                string[] parts = StringDecoder.SplitString(pairs[num1], ResponseParser.DecodeStringAlternate(3, 333513744, 'ú'), true, false);
                // A pair with more than two parts, or a single empty part, leaves both of its
                // slots null. A key given without a value leaves the odd slot null.
                if(parts.Length == 2 || (parts.Length == 1 && !StringDecoder.IsNullOrEmpty(parts[0])))
                {
                    this.state.Hosts[num1 * 2] = parts[0];
                    if(parts.Length == 2)
                    {
                        this.state.Hosts[num1 * 2 + 1] = parts[1];
                    }
                }
            }
        }

        private string FindNamedValue()
        {
            if(this.state.Hosts != null && this.state.Hosts.Length >= 2)
            {
                string obj = ResponseParser.DecodeStringAlternate(5, 333513047, 'º');
                // The bound Length - 1 keeps num + 1 inside the array.
                for(int num = 0; num < this.state.Hosts.Length - 1; num += 2)
                {
                    // A separator is added whenever the text built so far is not empty, even when
                    // this slot's key turns out to be empty.
                    if(execmodel.ExistsExecutor.ParseOrLength<string>(obj, 'Ă', 'Ķ') > 0)
                    {
                        obj = QueryPreparationStatement.ConcatenateValues<string, string>(obj, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675265679), 172, 186);
                    }
                    // Slots with no key are skipped. A key whose value slot is null still has its
                    // separator appended.
                    if(!StringDecoder.IsNullOrEmpty(this.state.Hosts[num]))
                    {
                        obj = QueryPreparationStatement.ConcatenateValues<string, string>(obj, this.state.Hosts[num], 425, 447);
                        obj = QueryPreparationStatement.ConcatenateValues<string, string>(obj, ResponseParser.DecodeStringAlternate(6, 333513749, 'Ê'), 740, 754);
                        obj = QueryPreparationStatement.ConcatenateValues<string, string>(obj, this.state.Hosts[num + 1], 883, 869);
                    }
                }
                return obj;
            }
            return ResponseParser.DecodeStringAlternate(4, 333513046, '·');
        }

        private void ProcessGuarded(string str)
        {
            // The flag stays set only while ApplyConnectionString runs, and the finally block
            // clears it even if that call throws.
            this.isConnected3 = true;
            try
            {
                this.ApplyConnectionString(str);
            }
            finally
            {
                this.isConnected3 = false;
            }
        }

        private string GetSettingText()
        {
            object obj = this.state.Label;
            // The as cast yields null when Label is not a string.
            return obj as string;
        }

        private string LookupPairValue(string str)
        {
            if(this.state.Hosts != null && this.state.Hosts.Length >= 2 && str != null)
            {
                // Keys are compared in order, and the first match returns its value slot, which
                // may be null.
                for(int num = 0; num < this.state.Hosts.Length - 1; num += 2)
                {
                    if(SmpSessionTable.KeysEqual<string, string>(str, this.state.Hosts[num], 'ɲ', 'Ȝ'))
                    {
                        return this.state.Hosts[num + 1];
                    }
                }
            }
            // With no table, a null input or no matching key, the input is returned unchanged.
            return str;
        }

        private ConnectionOptions2 BuildNodeFromText(string str)
        {
            object obj = new SqlArgumentParser(str, true);
            string text = ((SqlArgumentParser)obj).ReadText();
            // The first token goes through ParseMailbox, and the second token is read only to be
            // skipped.
            object mailbox = this.ParseMailbox(text);
            ((SqlArgumentParser)obj).ReadText();
            // C# evaluates arguments from left to right, so the third token is read as the first
            // argument and the fourth token as the third.
            object address = ConditionNormalizer2.ConcatOrReplace<string, string, string>((obj as SqlArgumentParser).ReadText(), nsoftware.IPWorks.ECertMgr.Ⴍ(5, 1, 675265719), (obj as SqlArgumentParser).ReadText(), '\u030C', 870);
            return new ConnectionOptions2(mailbox as string, (string)address, ResponseParser.DecodeStringAlternate(8, 333513050, '\u0094'), 0);
        }

        private string NormalizeValue(string str)
        {
            object obj;
            object obj1;
            bool flag1 = false;
            str = this.NormalizeText(str);
            if(execmodel.ExistsExecutor.ParseOrLength<string>(str, 'Π', 'Δ') > 0)
            {
                // Only a non-empty string that does not equal the decoded string is parsed.
                // Anything else returns the fixed decoded result.
                flag1 = !SmpSessionTable.KeysEqual<string, string>(str, MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'O', 278953213), 'Ƿ', 'ƙ');
            }
            if(!flag1)
            {
                return ResponseParser.DecodeStringAlternate(8, 333513050, '¨');
            }
            obj1 = new SqlArgumentParser(str, true);
            // The first clause is always built, even when it is empty. Later clauses are read
            // until an empty one stops the loop.
            string text = (obj1 as SqlArgumentParser).ParseClause(false);
            obj = new TextBuffer(this.BuildNodeFromText(text).BuildArguments());
            text = ((SqlArgumentParser)obj1).ParseClause(false);
            while(execmodel.ExistsExecutor.ParseOrLength<string>(text, 'ς', '϶') > 0)
            {
                ((TextBuffer)obj).Append(ResponseParser.DecodeStringAlternate(0, 333517662, '\u001E')).Append(this.BuildNodeFromText(text).BuildArguments());
                text = ((SqlArgumentParser)obj1).ParseClause(false);
            }
            return ((TextBuffer)obj).ToText();
        }

        private ItemList ParseItemList(string str)
        {
            ItemList arrayList = new ItemList();
            str = this.NormalizeText(str);
            // Yields an empty list for empty text or text equal to the decoded string. Otherwise
            // it has the same clause loop as NormalizeValue, but it keeps the nodes instead of
            // joining their text.
            if(execmodel.ExistsExecutor.ParseOrLength<string>(str, 'Ȟ', 'Ȫ') > 0 && !SmpSessionTable.KeysEqual<string, string>(str, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '?', 278953210), '\u0005', 'k'))
            {
                object obj_ = new SqlArgumentParser(str, true);
                string text = ((SqlArgumentParser)obj_).ParseClause(false);
                arrayList.AppendItem(this.BuildNodeFromText(text));
                text = ((SqlArgumentParser)obj_).ParseClause(false);
                while(execmodel.ExistsExecutor.ParseOrLength<string>(text, '\u008B', '¿') > 0)
                {
                    arrayList.AppendItem(this.BuildNodeFromText(text));
                    text = ((SqlArgumentParser)obj_).ParseClause(false);
                }
            }
            return arrayList;
        }
    }
}

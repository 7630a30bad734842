using System;


using System.Collections;




using MelmeTro.Formatters;

using nsoftware.IPWorks;

using MelmeTro.core;

using EvdeFen.Functions;

namespace DataAccess
{
    internal sealed class ResultSession
    {
        private string primaryText;

        private string secondaryText;

        private string tertiaryText;

        private int rowCount;

        private bool enabled;

        public ItemList ResultSet;

        public ItemList ResultRows;

        private TDS.Core.TDS_Header.HeaderStrings header;

        /// <summary>
        /// Starts with decoded default texts, a count of 0 and enabled set to true. The setters
        /// below overwrite these defaults one field at a time.
        /// </summary>
        public ResultSession()
        {
            header = new TDS.Core.TDS_Header.HeaderStrings();
            primaryText = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0094');
            header.Server = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0018');
            header.Database = ResponseParser.DecodeStringAlternate(5, 333513047, '\u0086');
            secondaryText = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0093');
            header.UserName = ResponseParser.DecodeStringAlternate(5, 333513047, 'h');
            tertiaryText = ResponseParser.DecodeStringAlternate(8, 333513050, '2');
            header.Password = ResponseParser.DecodeStringAlternate(0, 333513042, '\u00A1');
            header.Host = ResponseParser.DecodeStringAlternate(8, 333513050, '\u00A6');
            header.Instance = ResponseParser.DecodeStringAlternate(3, 333513041, '1');
            rowCount = 0;
            enabled = true;
        }
        public void SetEnabled(bool value)
        {
            enabled = value;
        }
        public void SetPrimaryText(string value)
        {
            primaryText = value;
        }
        public void SetHeaderTitle(string value)
        {
            header.Server = value;
        }
        public void SetHeaderBody(string value)
        {
            header.Database = value;
        }
        public void SetSecondaryText(string value)
        {
            secondaryText = value;
        }
        public void SetHeaderNote(string value)
        {
            header.UserName = value;
        }
        public void SetTertiaryText(string value)
        {
            tertiaryText = value;
        }
        public void SetHeaderSummary(string value)
        {
            header.Password = value;
        }
        public void SetHeaderFooter(string value)
        {
            header.Host = value;
        }
        public void SetHeaderLabel(string value)
        {
            header.Instance = value;
        }
        /// <summary>
        /// Only 0 to 4 are accepted. A value such as -1 or 5 throws AppException 222 and leaves the
        /// current count unchanged.
        /// </summary>
        public void SetRowCount(int value)
        {
            if (value < 0 || value >= 5)
            {
                throw new AppException(222, toitalic.Ⴃ(991498781, '\'', 7));
            }
            rowCount = value;
        }
        public bool IsEnabled()
        {
            return enabled;
        }
        public string GetPrimaryText()
        {
            return primaryText;
        }
        public string GetHeaderTitle()
        {
            return header.Server;
        }
        public string GetHeaderBody()
        {
            return header.Database;
        }
        public string GetSecondaryText()
        {
            return secondaryText;
        }
        public string GetHeaderNote()
        {
            return header.UserName;
        }
        public string GetTertiaryText()
        {
            return tertiaryText;
        }
        public string GetHeaderSummary()
        {
            return header.Password;
        }
        public string GetHeaderFooter()
        {
            return header.Host;
        }
        public string GetHeaderLabel()
        {
            return header.Instance;
        }
        public int GetRowCount()
        {
            return rowCount;
        }
        /// <summary>
        /// Rebuilds both lists from scratch on each call, reading entries from the value held in
        /// header.Password. Every entry adds exactly one item to ResultSet and one to ResultRows,
        /// so the two lists stay the same length and index i in one matches index i in the other.
        /// </summary>
        public void LoadResults()
        {
            ResultSet = new ItemList();
            ResultRows = new ItemList();
            StringResultCursor cursor = new StringResultCursor(header.Password, ECertMgr.Ⴍ(0, 6, 675265676), false);
            while (cursor.Advance())
            {
                string line = cursor.ReadToken();
                int separatorIndex = IndexEncoder.IndexOfSequence<string, string>(line, ResponseParser.DecodeStringAlternate(3, 333513744, '\u00FA'), 552, 567);
                // An entry with no separator still adds a pair: the whole line, upper-cased, as
                // the name and a fixed default text as the value. Without this, the lists would
                // fall out of step.
                if (separatorIndex == -1)
                {
                    ValueResultSet.AddToList<object, ArrayList>(ResultSet, UPPER.TrimText<string>(line, 457, 393), 580, 629);
                    ValueResultSet.AddToList<object, ArrayList>(ResultRows, ResponseParser.DecodeStringAlternate(2, 333513040, 'T'), 766, 719);
                }
                else
                {
                    // The name is the part before the separator, upper-cased but not trimmed. The
                    // value is everything after it, trimmed. For example, "a = b " gives the name
                    // "A " and the value "b".
                    ValueResultSet.AddToList<object, ArrayList>(ResultSet, UPPER.TrimText<string>(StringDecoder.Substring(line, 0, separatorIndex), 869, 805), 92, 109);
                    ResultRows.Add(StringDecoder.SubstringFrom(line, separatorIndex + 1).Trim());
                }
            }
        }
        /// <summary>
        /// The type initializer runs once, before the first instance is built, so the resolver is
        /// registered before any constructor call decodes its default texts.
        /// </summary>
        static ResultSession()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

/*
 * Exposes XML held in one column of a result set as a series of rows for a cross apply, and reads
 * named values from the current row's node. The constructor takes a row path and a value mode from
 * the cross apply's second and third parameters. The first MoveNext parses the column's XML and
 * moves to the first row. Each later call raises a row index and rebuilds the path, and a failed
 * path selection marks the end. ReadXmlText looks up a name in attributes, element text or both,
 * depending on the mode.
 */
using System;

using nsoftware.IPWorks;

using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class XPathCursor : IColumnResolver
    {
        string  rowPath;
        /// <summary>
        /// Mode 0 reads attributes and elements, 1 reads attributes only and 2 reads elements only;
        /// any other value reads neither, so ReadXmlText returns null.
        /// </summary>
        int     valueMode;
        /// <summary>
        /// Holds the shared cursor state: count is the source column index, index is the 1-based
        /// row position, flagOne marks that XML was loaded and flagTwo marks that the rows ran out.
        /// </summary>
        CipherEncryptor.EncryptorState state = new CipherEncryptor.EncryptorState();

        public XPathCursor(IResultSet resultSet, int column, SqlCrossApply crossApply)
        {
            state.resultSet = resultSet as IResultSet;
            state.count = column;
            rowPath = CrossApplyRewriter.EvaluateSecondParameterAsString(crossApply);
            state.crossApply = crossApply;
            valueMode = CrossApplyRewriter.EvaluateThirdParameterAsInt(crossApply);

            // With no row path given, a default is built from the column number.
            if (Utilities.IsNullOrEmpty(rowPath))
            {
                rowPath = ECertMgr.Ⴍ(column, 8, 675255698);
            }
        }


        /// <summary>
        /// With clear true, the parsed document is dropped and the next MoveNext parses again. With
        /// false, the document is kept and index 0 makes the next MoveNext step back to row 1.
        /// </summary>
        public void Reset(bool clear)
        {
            if (clear)
            {
                state.writer = null;
                state.flagOne = false;
            }

            state.index = 0;
            state.flagTwo = false;
        }

        public bool IsEmpty()
        {
            return false;
        }

        public bool MoveNext()
        {
            if (state.flagOne)
            {
                Advance();
            }
            else
            {
                Load();
            }

            return !state.flagTwo;
        }

        /// <summary>
        /// With mode 0 an attribute is tried first, and the child element text is used only when
        /// the attribute is missing or empty.
        /// </summary>
        public string ReadXmlText(string name)
        {
            string value = null;
            if (state.writer != null && !state.flagTwo)
            {
                if (IncludesAttributes())
                {
                    value = ReadAttribute(name);
                }

                if (Utilities.IsNullOrEmpty(value) && IncludesElements())
                {
                    value = ReadElementText(name);
                }
            }

            return value;
        }

        public SqlColumnDefinition GetColumnDefinition(SqlColumn column)
        {
            object definition = state.crossApply.GetColumnDef(column);
            return definition as SqlColumnDefinition;
        }

        public bool IsSameCrossApply(SqlCrossApply crossApply)
        {
            // Compares by reference, so an equal but separate cross apply instance does not match.
            bool same = (object)state.crossApply == (object)crossApply;
            return same;
        }

        /// <summary>
        /// The explicit interface members pass straight to the public methods.
        /// </summary>
        bool IColumnResolver.IsCrossApply(SqlCrossApply crossApply)
        {
            return IsSameCrossApply(crossApply);
        }

        void IColumnResolver.SetStrict(bool value)
        {
            Reset(value);
        }

        string IColumnResolver.ResolveName(string name)
        {
            return ReadXmlText(name);
        }

        bool IColumnResolver.IsNullable()
        {
            return MoveNext();
        }

        bool IColumnResolver.IsResolved()
        {
            return IsEmpty();
        }

        bool IncludesAttributes()
        {
            bool result = valueMode == 0 || valueMode == 1;
            return result;
        }

        bool IncludesElements()
        {
            bool result = valueMode == 0 || valueMode == 2;
            return result;
        }



        string ReadAttribute(string name)
        {
            for (int i = 0; i < state.writer.GetXAttributes_Count(); i++)
            {
                // The name comparison ignores case, and the first matching attribute wins.
                if (!Utilities.EqualIgnoreCaseInvariant(name, state.writer.GetXAttributes_Name(i))) continue;

                return state.writer.GetXAttributes_Value(i);
            }

            return null;
        }

        string ReadElementText(string name)
        {
            string text = null;

            // The row path is saved and restored in finally, so a failed lookup still leaves the
            // cursor on its current row; the failure itself returns null.
            string path = state.writer.GetXPath() as string;
            try
            {
                state.writer.SetXPath(name);
                text = state.writer.GetXText() as string;
            }
            catch (Exception)
            {
                text = null;
            }
            finally
            {
                state.writer.SetXPath(path);
            }

            return text;
        }

        void Load()
        {
            state.flagOne = true;

            // A negative column loads nothing but still counts as loaded.
            if (state.count < 0) return;

            state.index = 0;
            state.flagTwo = false;

            string xml = (string)state.resultSet.GetValue(state.count);

            if (!Utilities.IsNullOrEmpty(xml))
            {
                state.writer = new EXML();
                // Keeps a DOM so the later SetXPath calls can move around the parsed document.
                state.writer.SetBuildDOM(true);

                state.writer.SetInputData(xml as string);
                state.writer.Parse();

                Advance();
            }
        }

        string BuildPath(string path, int position)
        {
            object[] parts = new object[4]
            {
                path, MelmeTro.Formatters.toitalic.Ⴃ(991545752, 'Ð', 2), position, StringResolver.DecodeString(15L, null, 994157583, 2)
            };

            // Joins the row path, a decoded text, the position and another decoded text into one
            // XPath.
            string result = ArrayJoiner.JoinValues(parts, 'D', '.') as string;
            return result;
        }


        void Advance()
        {
            // Starts from 0 after Load or Reset, so the first Advance selects row 1.
            state.index += 1;

            try
            {
                state.writer.SetXPath(BuildPath(rowPath, state.index));
            }
            catch (Exception)
            {
                // Any exception from SetXPath is taken as running past the last row.
                state.flagTwo = true;
            }
        }

        static XPathCursor()
        {
            // Runs once, before the type is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}

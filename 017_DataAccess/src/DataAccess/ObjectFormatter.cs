/*
 * Keeps an ordered list of entries and offers index-based operations that append, overwrite,
 * remove, truncate and read them back as text. FormatValue guards each read: a bad index and a
 * null entry each get their own fixed text. FormatSafe and MeasureValue compute a number from that
 * text. ToString joins all entries between an opening and a closing text. The static constructor
 * makes its registration call before any instance is created.
 */
namespace DataAccess
{
    using System;
    using System.Collections;
    using System.Text;

    internal sealed class ObjectFormatter
    {
        /// <summary>
        /// Shared backing list for every method; the int keys the methods take are positions in
        /// this list.
        /// </summary>
        private ItemList items = new ItemList();

        static ObjectFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public ObjectFormatter()
        {
        }

        public string FormatValue(int value)
        {
            object result;
            // Indexes below zero or at or past the count never reach GetItem and get a fixed text
            // instead, so callers may probe any index.
            if (value < 0 || value >= this.items.CountItems())
            {
                result = ResponseParser.DecodeStringAlternate(5, 333513047, '\u009D');
            }
            else
            {
                // A stored null gets a second fixed text, kept apart from the out-of-range case.
                if (this.items.GetItem(value) == null)
                {
                    result = ResponseParser.DecodeStringAlternate(2, 333513040, '\u00B9');
                }
                else
                {
                    result = ValueConverter.GetValueOr<object>(this.items.GetItem(value), 610, '\u0255');
                }
            }
            return (string)result;
        }
        public int ReserveSlot(int value)
        {
            this.items.AppendItem(SubExpressionWrapper.ToText<object>(value, '\u0261', 546));
            return 0;
        }
        public int WriteName(string value)
        {
            this.items.AppendItem(value);
            return 0;
        }
        public int WriteNamedValue(string value, int key)
        {
            // Key is lowered to the bound computed from the text when it exceeds it, so the piece
            // taken from position 0 asks for no more than that bound; for example, bound 5 with
            // key 8 gives key 5.
            if (key > execmodel.ExistsExecutor.ParseOrLength<string>(value, '\u01B2', '\u0186'))
            {
                key = execmodel.ExistsExecutor.ParseOrLength<string>(value, '\u0177', '\u0143');
            }
            this.items.AppendItem(StringDecoder.Substring(value, 0, key));
            return 0;
        }
        public int ResetTo(int value)
        {
            this.items.TrimFrom(value);
            return 0;
        }
        public int WriteTagged(int key, string value)
        {
            this.items.SetItem(value, key);
            return 0;
        }
        public int WriteOffset(int key, int value)
        {
            this.items.SetItem(SubExpressionWrapper.ToText<object>(value, '\u0127', 356), key);
            return 0;
        }
        public int ReadSize()
        {
            return this.items.CountItems();
        }
        public void Reset()
        {
            this.items.TrimFrom(0);
        }
        public int FormatSafe(int key)
        {
            int result = 0;
            try
            {
                // An exception thrown while formatting or converting becomes 0, so a failure looks
                // the same as a real 0 result.
                result = execmodel.ExistsExecutor.ParseOrLength<string>(this.FormatValue(key), '\u033A', '\u030F');
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }
        public int MeasureValue(int key)
        {
            // Same computation as FormatSafe, but exceptions reach the caller.
            return execmodel.ExistsExecutor.ParseOrLength<string>(this.FormatValue(key), '\u0275', '\u0241');
        }
        public int WriteLabel(string key)
        {
            return SqlBulkDeleter.FindIndexInList<object, ArrayList>(this.items, key, '\u0360', 824);
        }

        public int WriteFlag(int key)
        {
            // Out-of-range keys are ignored, and the method returns 0 either way.
            if (key >= 0 && key < this.items.CountItems())
            {
                this.items.RemoveIndex(key);
            }
            return 0;
        }
        public string[] ReadNames()
        {
            return (string[])AesCipher.AesEncryptor.ToTypedArray<Type, ArrayList>(this.items, typeof(string), 610, 563);
        }
        public override string ToString()
        {
            StringBuilder stringBuilder =
                new StringBuilder(MelmeTro.Formatters.toitalic.Ⴃ(991545746, 'G', 8));
            if (this.items.CountItems() > 0)
            {
                // The first entry goes in without a leading separator and each later one is
                // preceded by it, so n entries give n−1 separators; an empty list yields only the
                // opening and closing texts.
                execmodel.ScalarListSubQuery.AppendText<StringBuilder, string>(stringBuilder, ValueConverter.GetValueOr<object>(this.items.GetItem(0), 700, '\u028B'), 1013, 896);
                for (int i = 1; i < this.items.CountItems(); i++)
                {
                    execmodel.ScalarListSubQuery.AppendText<StringBuilder, string>(stringBuilder, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 2, 675265672), 388, 497);
                    execmodel.ScalarListSubQuery.AppendText<StringBuilder, string>(stringBuilder, ValueConverter.GetValueOr<object>(this.items.GetItem(i), 76, '{'), 32, 85);
                }
            }
            // The closing text is appended whether or not any entries were written.
            stringBuilder.Append(StringResolver.DecodeString(13L, null, 994157580, 1));
            return stringBuilder.ToString();
        }
    }
}

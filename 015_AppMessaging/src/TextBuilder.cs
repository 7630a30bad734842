using System;
using System.Globalization;
using System.Text;

namespace App.Messaging
{
    /// <summary>
    /// A growing text. Ranges are given as start and end index (end excluded). Bytes are appended
    /// and read back one character per byte, so the builder can also collect binary data.
    /// </summary>
    internal sealed class TextBuilder
    {
        private readonly StringBuilder text;

        public TextBuilder()
        {
            this.text = new StringBuilder();
        }

        public TextBuilder(int capacity)
        {
            this.text = new StringBuilder(capacity);
        }

        public TextBuilder(string value)
        {
            this.text = new StringBuilder(value ?? "");
        }

        public int Length
        {
            get { return this.text.Length; }
            set { this.text.Length = value; }
        }

        public char this[int index]
        {
            get { return this.text[index]; }
            set { this.text[index] = value; }
        }

        public TextBuilder Append(string value)
        {
            this.text.Append(value);
            return this;
        }

        public TextBuilder Append(char value)
        {
            this.text.Append(value);
            return this;
        }

        public TextBuilder Append(int value)
        {
            this.text.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public TextBuilder Append(long value)
        {
            this.text.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public TextBuilder Append(TextBuilder value)
        {
            if (value != null)
            {
                this.text.Append(value.text.ToString());
            }
            return this;
        }

        public TextBuilder Append(byte[] value)
        {
            if (value != null)
            {
                foreach (byte b in value)
                {
                    this.text.Append((char)b);
                }
            }
            return this;
        }

        public TextBuilder Append(object value)
        {
            if (value is byte[])
            {
                return Append((byte[])value);
            }
            this.text.Append(value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture));
            return this;
        }

        public TextBuilder Insert(int index, string value)
        {
            this.text.Insert(index, value);
            return this;
        }

        /// <summary>Removes the characters from start up to end (excluded).</summary>
        public TextBuilder Delete(int start, int end)
        {
            if (end > this.text.Length)
            {
                end = this.text.Length;
            }
            if (start < end)
            {
                this.text.Remove(start, end - start);
            }
            return this;
        }

        public void SetLength(int length)
        {
            this.text.Length = length;
        }

        public int IndexOf(string value)
        {
            return this.text.ToString().IndexOf(value, StringComparison.Ordinal);
        }

        public string Substring(int start, int end)
        {
            return this.text.ToString(start, end - start);
        }

        /// <summary>Reverses the characters in place.</summary>
        public TextBuilder Reverse()
        {
            char[] chars = this.text.ToString().ToCharArray();
            Array.Reverse(chars);
            this.text.Length = 0;
            this.text.Append(chars);
            return this;
        }

        /// <summary>The characters as bytes, one byte per character.</summary>
        public byte[] GetBytes()
        {
            byte[] data = new byte[this.text.Length];
            for (int index = 0; index < data.Length; index++)
            {
                data[index] = (byte)this.text[index];
            }
            return data;
        }

        public bool Equals(string value)
        {
            return value != null && this.text.ToString().Equals(value);
        }

        public override string ToString()
        {
            return this.text.ToString();
        }
    }
}

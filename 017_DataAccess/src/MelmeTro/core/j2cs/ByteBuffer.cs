using System;
using System.Text;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style StringBuffer over StringBuilder: Append returns the buffer for chaining,
    /// Length can be read and set, and CharAt and SetLength follow java.lang.StringBuffer.
    /// </summary>
    public class ByteBuffer
    {
        private readonly StringBuilder builder;

        public ByteBuffer()
        {
            builder = new StringBuilder();
        }

        public ByteBuffer(string text)
        {
            builder = new StringBuilder(text);
        }

        public ByteBuffer(int capacity)
        {
            builder = new StringBuilder(capacity);
        }

        public int Length
        {
            get { return builder.Length; }
            set { builder.Length = value; }
        }

        public char this[int index]
        {
            get { return builder[index]; }
            set { builder[index] = value; }
        }

        public ByteBuffer Append(string value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(object value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(char value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(char[] value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(char[] value, int startIndex, int charCount)
        {
            builder.Append(value, startIndex, charCount);
            return this;
        }

        public ByteBuffer Append(bool value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(int value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(long value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(double value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(float value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Append(decimal value)
        {
            builder.Append(value);
            return this;
        }

        public ByteBuffer Insert(int index, string value)
        {
            builder.Insert(index, value);
            return this;
        }

        public ByteBuffer Insert(int index, object value)
        {
            builder.Insert(index, value);
            return this;
        }

        public char CharAt(int index)
        {
            return builder[index];
        }

        public void SetLength(int length)
        {
            builder.Length = length;
        }

        public string Substring(int startIndex)
        {
            return builder.ToString(startIndex, builder.Length - startIndex);
        }

        public string Substring(int startIndex, int length)
        {
            return builder.ToString(startIndex, length);
        }

        public int IndexOf(string value)
        {
            return builder.ToString().IndexOf(value, StringComparison.Ordinal);
        }

        public int LastIndexOf(string value)
        {
            return builder.ToString().LastIndexOf(value, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}

using System;
using System.Collections;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// Enumerates a list from the front. CurrentPosition is the position of the next element; subclasses that
    /// tokenize text keep their scan state in CurrentPosition, MaxDelimiter (highest delimiter) and ReturnDelimiters (return delimiters).
    /// </summary>
    public class JavaVectorEnumeration : JavaEnumeration
    {
        protected internal int CurrentPosition;
        protected internal char MaxDelimiter;
        protected internal bool ReturnDelimiters;
        private readonly IList list;

        protected JavaVectorEnumeration()
        {
        }

        public JavaVectorEnumeration(IList list)
        {
            this.list = list;
        }

        public virtual bool HasMoreElements()
        {
            return list != null && CurrentPosition < list.Count;
        }

        public virtual object NextElement()
        {
            if (!HasMoreElements())
            {
                throw new InvalidOperationException();
            }
            return list[CurrentPosition++];
        }
    }
}

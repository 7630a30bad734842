using System;
using System.Collections;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// Enumerates a list from the front. Ⴐ is the position of the next element; subclasses that
    /// tokenize text keep their scan state in Ⴐ, Ⴀ (highest delimiter) and Ⴍ (return delimiters).
    /// </summary>
    public class JavaVectorEnumeration : JavaEnumeration
    {
        protected internal int Ⴐ;
        protected internal char Ⴀ;
        protected internal bool Ⴍ;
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
            return list != null && Ⴐ < list.Count;
        }

        public virtual object NextElement()
        {
            if (!HasMoreElements())
            {
                throw new InvalidOperationException();
            }
            return list[Ⴐ++];
        }
    }
}

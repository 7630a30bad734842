using System;
using System.Collections;
using System.Collections.Generic;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// Typed enumerator over a JavaArrayList, front to back.
    /// </summary>
    public class JavaArrayListEnum<T> : IEnumerator<T>
    {
        private readonly IList list;
        private int index = -1;

        public JavaArrayListEnum(IList list)
        {
            this.list = list;
        }

        public T Current
        {
            get { return (T)list[index]; }
        }

        object IEnumerator.Current
        {
            get { return list[index]; }
        }

        public bool MoveNext()
        {
            if (index + 1 >= list.Count)
            {
                index = list.Count;
                return false;
            }
            index++;
            return true;
        }

        public void Reset()
        {
            index = -1;
        }

        public void Dispose()
        {
        }
    }
}

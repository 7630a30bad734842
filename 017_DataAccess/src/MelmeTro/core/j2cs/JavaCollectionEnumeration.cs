using System;
using System.Collections;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A JavaEnumeration over any .NET enumerator, such as the keys or values of a table.
    /// </summary>
    public partial class JavaCollectionEnumeration : JavaEnumeration
    {
        private readonly IEnumerator enumerator;
        private bool pending;
        private bool ended;

        public JavaCollectionEnumeration(IEnumerable collection)
        {
            enumerator = collection.GetEnumerator();
        }

        public bool HasMoreElements()
        {
            if (!pending && !ended)
            {
                pending = enumerator.MoveNext();
                ended = !pending;
            }
            return pending;
        }

        public object NextElement()
        {
            if (!HasMoreElements())
            {
                throw new InvalidOperationException();
            }
            pending = false;
            return enumerator.Current;
        }
    }
}

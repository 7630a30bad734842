using System.Collections.Generic;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// A Java-style Stack: Push, Pop and Peek of Stack&lt;T&gt;, plus Empty().
    /// </summary>
    public class JavaStack<T> : Stack<T>
    {
        public bool Empty()
        {
            return Count == 0;
        }
    }
}

/*
 * Java-style enumeration: check HasMoreElements before each NextElement call.
 */
using System;
using System.Runtime.CompilerServices;

namespace MelmeTro.core.j2cs
{
    public interface JavaEnumeration
    {
        Object NextElement();

        bool HasMoreElements();
    }
}

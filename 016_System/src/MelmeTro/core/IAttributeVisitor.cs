/*
 * Contract for mapping one attribute to the attribute that should replace it.
 */
using System;
using System.Data.Common;

namespace MelmeTro.core
{
    interface IAttributeVisitor
    {
        Attribute Visit(Attribute attribute);
    }
}

/*
 * Maps a PasswordPropertyTextAttribute to the shared No instance when ShowPassword is set and to
 * Yes otherwise, so values are masked by default; every other attribute is returned unchanged. The
 * grid sets ShowPassword before each pass.
 */
using System;
using System.Data.Common;
using System.ComponentModel;

namespace MelmeTro.core
{
    class PasswordTextAttributeVisitor : IAttributeVisitor
    {
        public bool ShowPassword = false;

        public PasswordTextAttributeVisitor()
        {
            ShowPassword = false;
        }

        public Attribute Visit(Attribute attribute)
        {
            if (attribute is PasswordPropertyTextAttribute)
            {
                if (ShowPassword)
                {
                    return PasswordPropertyTextAttribute.No;
                }
                else
                {
                    return PasswordPropertyTextAttribute.Yes;
                }
            }
            return attribute;
        }
    }
}

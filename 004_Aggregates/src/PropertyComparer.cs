/*
 * Orders PropertySet items by "Category" and then "Name" for a comparer base class, and gives each
 * item's name. Values are read through Fc. A PropertyException during comparison stops the loop
 * and keeps the last result; during naming it yields an empty string.
 */
using System;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Data.Sql;
using Microsoft.SqlServer.Server;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace Aggregates {
internal partial class PropertyComparer : ComparerBase<PropertySet>
{
    public PropertyComparer(string[] c)
        : this(c, PropertyNames)
    {            
    }
    public override int Compare(PropertySet c, PropertySet h)
    {
        // A null on either side makes the pair compare as equal.
        if (null == c || null == h)
        {
            return 0;
        }
        string[] sa = new string[] { "Category", "Name" };
        int r = 0;
        try
        {
            for (int i = 0; i < sa.Length; i++)
            {
                string a = c.Fc(sa[i]);
                string b = h.Fc(sa[i]);
                // CompareTo is culture-sensitive. The first nonzero result ends the loop, so names
                // are compared only when the categories tie.
                r = a.CompareTo(b);
                if (r != 0)
                {
                    break;
                }
            }
        }
        catch (PropertyException)
        {
        }
        return r;
    }
    protected internal override string GetName(PropertySet b)
    {
        try
        {
            return b.Fc("Name");
        }
        catch (PropertyException)
        {
        }
        // Reached only when Fc throws a PropertyException.
        return "";
    }
    protected internal override void ThrowInvalidIndex(int idx)
    {
        throw new PropertyException("SqlException", Messages.I("Invalid porperty index [{0}].", idx));
    }
    protected internal override void ThrowInvalidName(string order)
    {
        throw new PropertyException("SqlException", Messages.I("Invalid property name '{0}'.", order));
    }

        /// <summary>
        /// This list is passed to the chained constructor.
        /// </summary>
        public static string[] PropertyNames = new string[] { "Name", "ShortDescription", "Type", "Values", "Default", "Category", "Required", "Value", "IsSessionProperty", "PropertyName" };
    }
}

/*
 * Orders strings by comparing them with case ignored, through string.Compare with its ignoreCase
 * argument set to true.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class CaseInsensitiveStringComparer : System.Collections.Generic.IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return string.Compare(x, y, true);
        }
    }
}

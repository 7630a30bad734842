/*
 * Returns the one-based position of the first argument within the second, or null when either
 * argument is null.
 */
using System;
using EvdeFen.Functions;
#pragma warning disable 419, 1587, 1591

namespace EvdeFen.Functions
{
    
    internal class POSITION : DbFunction
    {
        public POSITION() : 
                base("POSITION", 11, 2, 2)
        {
        }
        
        public override object Evaluate(object[] parameters)
        {
            object result = null;
            CheckParameters(parameters);
            if ((IsNullParameter(parameters[0]) || IsNullParameter(parameters[1])))
            {
                return null;
            }
            // The argument order is reversed here: the second parameter is the text being searched
            // and the first is the substring sought.
            System.String text = DbFunction.Converter.GetValueAsString(parameters[1], null);
            System.String substring = DbFunction.Converter.GetValueAsString(parameters[0], null);
            // IndexOf returns -1 when the substring is absent, so a miss yields 0. For example,
            // "lo" in "hello" gives 3 + 1 = 4, and an empty substring gives 1.
            result = (text.IndexOf(substring, 0) + 1);
            return result;
        }
    }
}

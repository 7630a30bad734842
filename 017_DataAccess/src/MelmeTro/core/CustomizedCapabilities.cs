/*
 * Implements ICustomizedCapabilities by reporting no table capabilities, whatever catalog, schema
 * or table is asked for.
 */
using System;

namespace MelmeTro.core
{
    public class CustomizedCapabilities : ICustomizedCapabilities
    {
        public string[] GetTableCapabilities(string catalog, string schema, string table)
        {
            // Each call returns a new non-null, zero-length array, so callers can iterate without
            // null checks.
            System.Array strArray = new string[]{};
            return (string[])strArray;
        }
    }
}

/*
 * Subclasses KeyUsageExtension unchanged, passing an optional byte array to the base constructor.
 */
using System;

namespace App.Messaging
{
    /// <summary>Wrapper class for raw octets.</summary>
    sealed class RawOctetString : KeyUsageExtension
    {
        public RawOctetString()
        {

        }

        public RawOctetString(Byte[] e) : base(e)
        {

        }
    }
}

using System;

namespace App.Messaging
{
    /// <summary>
    /// Unique identifiers for provider objects.
    /// </summary>
    internal static class IdGenerator
    {
        /// <summary>A new identifier: 32 hexadecimal digits of a random GUID.</summary>
        public static string GenerateId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}

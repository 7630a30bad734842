/*
 * Holds a name, size and position counters, flags, and an eight-byte digit buffer. The constructor
 * fills the buffer from the characters 6, 4, 4 through LoadBits, and ForceOddDigits can later
 * change it.
 */
namespace App.Messaging
{
    internal sealed class FileModePermissions
    {
	
        public string Prefix = "";
	
        public string Suffix = "";
	
        public string Name;
	
        public long Size;
        public long Offset;
        public long Capacity;
        public long Position;

        public const byte FirstCode = 53;
        public const byte SecondCode = 76;
        
        public byte[] Bits;
        public bool Enabled;
        public bool Dirty;

        public FileModePermissions()
        {
            Bits = new byte[8];
            byte[] defaults = { (byte) '6', (byte) '4', (byte) '4' };
            this.LoadBits(defaults);
        }

        internal void LoadBits(byte[] source)
        {
            IEntryMetadata.F(source, Bits);
        }

        internal void ForceOddDigits()
        {
            // Each digit at index 4 to 6 that is above zero gets its lowest bit set, so '6'
            // becomes '7' and '4' becomes '5'. A '0', or any byte below '0', is left unchanged.
            if (Bits[4] - '0' > 0)
                Bits[4] = (byte) ('0' + ((Bits[4] - '0') | 1));
            if (Bits[5] - '0' > 0)
                Bits[5] = (byte) ('0' + ((Bits[5] - '0') | 1));
            if (Bits[6] - '0' > 0)
                Bits[6] = (byte) ('0' + ((Bits[6] - '0') | 1));
        }
    }
}

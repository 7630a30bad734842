/*
 * Holds encoded bytes and HeaderLength; when non-zero, it makes WriteBlock switch the receiving
 * writer to indefinite form.
 */
namespace App.Messaging {
    internal
    sealed
    class EncodedBlock {
        // Encoded Content
        internal byte[] Data;

        internal int HeaderLength = (int)Asn1Buffer.ClassUniversal;
    }
}

/*
 * Builds a key object from a KeyBlob by switching on its numeric KeyType. For types 1, 2 and 3 it
 * creates an empty object, copies each non-empty byte array from the blob's matching parameter set
 * into it as a BigNumber, and then passes text to that object's setup method. Type 4 instead
 * builds a MessagePart directly from the blob's PrivateKey fields. Any other KeyType leaves the
 * result null.
 */
namespace DataAccess {
    
    internal sealed partial class KeyExporter {
        
        /// <summary>
        /// The caller must check the result, which is null for a KeyType outside 1 to 4. Text is
        /// forwarded unchanged to whichever object is built.
        /// </summary>
        public static SessionBase2 ImportPrivateKey(KeyBlob keyBlob, string text) {
            SessionBase2 result = null;
            if (keyBlob.KeyType == 1) {
                ConnectionSession2 rsaKey = new ConnectionSession2();
                // Each component is checked for null and for zero length, so a missing part leaves
                // its property at the default rather than building a number from an empty array.
                // The next seven fields follow the same pattern.
                if (keyBlob.RsaParameters.Modulus != null && keyBlob.RsaParameters.Modulus.Length > 0) {
                    rsaKey.Key = new BigNumber(1, keyBlob.RsaParameters.Modulus);
                }
                if (keyBlob.RsaParameters.Exponent != null && keyBlob.RsaParameters.Exponent.Length > 0) {
                    rsaKey.Salt = new BigNumber(1, keyBlob.RsaParameters.Exponent);
                }
                if (keyBlob.RsaParameters.D != null && keyBlob.RsaParameters.D.Length > 0) {
                    rsaKey.Nonce = new BigNumber(1, keyBlob.RsaParameters.D);
                }
                if (keyBlob.RsaParameters.P != null && keyBlob.RsaParameters.P.Length > 0) {
                    rsaKey.Tag = new BigNumber(1, keyBlob.RsaParameters.P);
                }
                if (keyBlob.RsaParameters.Q != null && keyBlob.RsaParameters.Q.Length > 0) {
                    rsaKey.Token = new BigNumber(1, keyBlob.RsaParameters.Q);
                }
                if (keyBlob.RsaParameters.DP != null && keyBlob.RsaParameters.DP.Length > 0) {
                    rsaKey.Digest = new BigNumber(1, keyBlob.RsaParameters.DP);
                }
                if (keyBlob.RsaParameters.DQ != null && keyBlob.RsaParameters.DQ.Length > 0) {
                    rsaKey.Signature = new BigNumber(1, keyBlob.RsaParameters.DQ);
                }
                if (keyBlob.RsaParameters.InverseQ != null && keyBlob.RsaParameters.InverseQ.Length > 0) {
                    rsaKey.Checksum = new BigNumber(1, keyBlob.RsaParameters.InverseQ);
                }
                // Connect runs only after every assignment, so it sees all the components the blob
                // supplied.
                rsaKey.Connect(text);
                result = rsaKey;
            }
            else if (keyBlob.KeyType == 3) {
                DbSessionWrapper session = new DbSessionWrapper();
                // Trailer and Digest are set only as a pair: if either one is null or empty,
                // neither HeaderKey nor BodyKey is assigned.
                if (keyBlob.PublicKey.Trailer != null && keyBlob.PublicKey.Digest != null && keyBlob.PublicKey.Trailer.Length > 0 && keyBlob.PublicKey.Digest.Length > 0) {
                    session.HeaderKey = new BigNumber(1, keyBlob.PublicKey.Trailer);
                    session.BodyKey = new BigNumber(1, keyBlob.PublicKey.Digest);
                }
                // Position is copied without any check, unlike the byte arrays around it.
                session.EntryIndex = keyBlob.PublicKey.Position;
                if (keyBlob.PublicKey.Header != null && keyBlob.PublicKey.Header.Length > 0) {
                    session.MetaKey = new BigNumber(1, keyBlob.PublicKey.Header);
                }
                session.Open(text);
                result = session;
            }
            else if (keyBlob.KeyType == 4) {
                // Nothing is checked here: the PrivateKey fields, the decoded string and text go
                // straight to the constructor.
                result = new MessagePart(keyBlob.PrivateKey.Position, keyBlob.PrivateKey.Checksum, keyBlob.PrivateKey.Signature, ResponseParser.DecodeStringAlternate(8, 333513050, '7'), text);
            }
            else if (keyBlob.KeyType == 2) {
                KeyComponentsBase dsaKey = new KeyComponentsBase();
                // This uses the same null-and-empty guard as the type 1 branch, applied to the
                // five DsaParameters arrays.
                if (keyBlob.DsaParameters.P != null && keyBlob.DsaParameters.P.Length > 0) {
                    dsaKey.P = new BigNumber(1, keyBlob.DsaParameters.P);
                }
                if (keyBlob.DsaParameters.Q != null && keyBlob.DsaParameters.Q.Length > 0) {
                    dsaKey.InverseQ = new BigNumber(1, keyBlob.DsaParameters.Q);
                }
                if (keyBlob.DsaParameters.G != null && keyBlob.DsaParameters.G.Length > 0) {
                    dsaKey.D = new BigNumber(1, keyBlob.DsaParameters.G);
                }
                if (keyBlob.DsaParameters.Y != null && keyBlob.DsaParameters.Y.Length > 0) {
                    dsaKey.Exponent = new BigNumber(1, keyBlob.DsaParameters.Y);
                }
                if (keyBlob.DsaParameters.X != null && keyBlob.DsaParameters.X.Length > 0) {
                    dsaKey.Q = new BigNumber(1, keyBlob.DsaParameters.X);
                }
                // As in the other branches, LoadComponents is called only after all assignments
                // are done.
                dsaKey.LoadComponents(text);
                result = dsaKey;
            }
            // The result stays null when no branch matched.
            return result;
        }
    }
}

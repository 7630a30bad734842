/*
 * Walks a tree of parsed key nodes depth-first and sorts what it finds into two caller-supplied
 * lists that every recursion level shares. A node matching the first marker has a child's text
 * turned into bytes, parsed into a DigestBuilder and wrapped in SqlSettings on moduleResult. A
 * node matching the RSA or DSA marker has its children's values gathered into parameters and
 * wrapped in a loader on exponentResult. Any other node passes the search on to its children, and
 * a small helper names a thread.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal partial class ConnectionStringParser3 : DataChannelBase, IClientSession
    {
        /// <summary>
        /// Parses the given bytes into a new DigestBuilder.
        /// </summary>
        /// <param name="decodedBytes" >The byte array to decode.</param>
        private static DigestBuilder ParseDerBlob(Byte[] decodedBytes)
        {
            // Each call builds a fresh DigestBuilder, so parsed blobs never share state.
            DigestBuilder ans =
                new DigestBuilder();
            ans.Parse(decodedBytes);
            return ans;
        }

        /// <summary>
        /// Reads the key parameters held by a parsed key node. An encoded key is passed to moduleResult,
        /// RSA and DSA parameters are passed to exponentResult; otherwise the child nodes are searched.
        /// </summary>
        /// <param name="discResult" >The parsed key node.</param>
        /// <param name="ldapName" >The name given to the loaded parameters.</param>
        /// <param name="moduleResult" >Receives the settings built from an encoded key.</param>
        /// <param name="exponentResult" >Receives the loaded RSA or DSA parameters.</param>
        private static void ExportKeyParameters(CacheNode discResult, String ldapName, ItemList moduleResult, ItemList exponentResult)
        {
            int i;
            CacheNode curKeyValue;
            CacheNode keyNode;
            SqlSettings keySettings;
            RSAParameters rsaKeyParams;
            DSAParameters dsaKeyParams;
            // A null node ends this branch quietly, which also guards the recursive calls below.
            if (discResult == null) {
                return;
            }
            // The markers are checked in a fixed order, and the first one that matches decides the
            // node's type. A node matching this one is never treated as RSA or DSA, and its
            // children are not searched.
            if (discResult.Contains(MelmeTro.Formatters.toitalic.Ⴃ(991516318, '¦', 4))) {
                keyNode = discResult.FindChild(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675225213)) as CacheNode;
                // If the expected child is missing, nothing is added and the search below this
                // node stops as well.
                if (keyNode == null) {
                    return;
                }
                keySettings = new SqlSettings();
                // The child's text is converted to bytes before parsing, and the key name is then
                // read from the parsed result.
                keySettings.ActiveSession = ParseDerBlob(StringDecoder.ToBytesFromText(keyNode.ToText()));
                keySettings.ConnectionText = GetKeyName(keySettings.ActiveSession);
                MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(moduleResult, keySettings, 66, 115);
                return;
            }
            if (discResult.Contains(ReturnValueCommand.DecodeTableEntry(1079428757, 2, 6, 11L))) {
                rsaKeyParams = new RSAParameters();
                // Each child sets at most one field through the else-if chain. A later child with
                // the same marker overwrites an earlier value, and unmatched children are ignored.
                for (i = 0; i < discResult.Length(); ++i) {
                    curKeyValue = discResult.NodeAt(i);
                    if (curKeyValue.Contains(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675233639))) {
                        rsaKeyParams.Modulus = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(MelmeTro.core.ConnectionOption.DecodeString(0, 1116051039, 4))) {
                        rsaKeyParams.Exponent = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(ResponseParser.DecodeStringAlternate(0, 333518492, 'Ô'))) {
                        rsaKeyParams.D = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(MelmeTro.Formatters.toitalic.Ⴃ(991553212, 'æ', 0))) {
                        rsaKeyParams.P = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(MelmeTro.Formatters.toitalic.Ⴃ(991533329, '\u000B', 0))) {
                        rsaKeyParams.Q = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0006', 278923199))) {
                        rsaKeyParams.InverseQ = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                }
                // The loader is added even when no child matched, in which case the unset fields
                // stay null as RSAParameters defaults them. The node's children are not searched
                // further.
                MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(exponentResult, new RsaParametersLoader(rsaKeyParams, ldapName), 509, 460);
                return;
            }
            if (discResult.Contains(nsoftware.IPWorks.ECertMgr.Ⴍ(6, 6, 675225164))) {
                dsaKeyParams = new DSAParameters();
                // This works like the RSA loop but fills the DSA fields, so a DSA key's values
                // must sit directly under this node.
                for (i = 0; i < discResult.Length(); ++i) {
                    curKeyValue = discResult.NodeAt(i);
                    if (curKeyValue.Contains(MelmeTro.Formatters.toitalic.Ⴃ(991553213, '\u00A0', 1))) {
                        dsaKeyParams.P = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(MelmeTro.Formatters.toitalic.Ⴃ(991533332, 't', 5))) {
                        dsaKeyParams.Q = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(StringResolver.DecodeString(2L, null, 994178323, 6))) {
                        dsaKeyParams.G = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'ï', 278964029))) {
                        dsaKeyParams.Y = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                    else if (curKeyValue.Contains(DaemonDataSourceFactory.ResolveName('t', 0, 1485131879, typeof(CipherBase2)))) {
                        dsaKeyParams.X = StringDecoder.ToBytesFromText(curKeyValue.ToText());
                    }
                }
                MelmeTro.core.ValueResultSet.AddToList<object, System.Collections.ArrayList>(exponentResult, new DsaParametersLoader(dsaKeyParams, ldapName), 561, 512);
                return;
            }
            // Only nodes matching none of the markers reach this loop. Results therefore appear in
            // depth-first order, and a key nested under a matched node is never found.
            for (i = 0; i < discResult.Length(); ++i) {
                ExportKeyParameters(discResult.NodeAt(i), ldapName, moduleResult, exponentResult);
            }
            return;
        }

        /// <summary>
        /// Casts the first argument to Thread and the second to string before assigning the name,
        /// so an object of another type throws InvalidCastException and a null thread throws when
        /// Name is set.
        /// </summary>
        internal static void SetThreadName<T0, T1>(T0 thread, T1 name, int key1, char key2) where T0 : class where T1 : class
        {
            ((System.Threading.Thread)(object)thread).Name = (string)(object)name;
        }
    }
}

/*
 * Carries out an elliptic-curve Diffie-Hellman exchange. A curve is chosen first with SelectCurve
 * or SetCurve, which also creates the peer key holder. A local key pair is then generated on that
 * curve or supplied through SetKeyPair. The peer's encoded point is split into X and Y and stored,
 * and the secret is computed from the local private value and the peer key. The peer key holds the
 * curve id that key generation, point storage and the secret check all read, so curve selection
 * must come before them. Two static tables translate between wire curve ids and the internal ids
 * kept on the peer key.
 */
namespace App.Messaging
{
    /// <summary>TLS version of the ECDHE key exchange for NamedGroups.</summary>
    internal sealed class EcdhKeyExchange : KeyAgreement
    {
        /// <summary>
        /// Local key pair, either generated by GetExactSizeBits or set through SetKeyPair; the
        /// shared secret needs its private value.
        /// </summary>
        private DsaPublicKey localKey;

        /// <summary>
        /// Holds the chosen internal curve id and, once received, the peer's public X and Y.
        /// </summary>
        private DsaPublicKey peerKey;

        public override byte[] ExportPublicValue()
        {
            return localKey.GetPublicPoint(false);
        }

        public override byte[] GetPublicValuePadded()
        {
            return ExportPublicValue();
        }

        public override void StorePublicValue(BigNumber2 info)
        {
        }

        public override void StoreRemoteValue(BigNumber2 info)
        {
        }

        public override void ComputeSharedSecret()
        {
        }

        /// <summary>
        /// The namedGroup argument is not used; the curve comes from peerKey, so SetCurve or
        /// SelectCurve must run first.
        /// </summary>
        public override void GeneratePrivateValue(int namedGroup)
        {
            GetExactSizeBits();
        }

        public override byte[] GetSharedSecretBytes()
        {
            // The check runs before the curve comparison because that comparison reads localKey.
            if (localKey == null)
            {
                throw new CryptoException("Private key is missing. Should not happen.");
            }
            // Local and peer keys must carry the same internal curve id before the secret is
            // derived.
            if (localKey.curveId != peerKey.curveId)
            {
                throw new CryptoException("Not on the same curve. Should not happen.");
            }
            return EcdsaCng2.ComputeEcdhSecret(localKey.privateValue, peerKey, false);
        }

        public override byte[] GetSharedSecretPadded()
        {
            return GetSharedSecretBytes();
        }

        /// <summary>
        /// Creates an "ecdh" algorithm with the native provider turned off, sets it to the peer
        /// key's curve and exports its parameters, private part included, as the local key pair.
        /// </summary>
        public void GetExactSizeBits()
        {
            EcdsaCng2 ecdh = (EcdsaCng2)CryptographyHelper.CreateAsymmetricAlgorithm("ecdh");
            ecdh.SetNativeProviderEnabled(false);
            ecdh.SetCurveId(peerKey.curveId);
            localKey = ecdh.ExportParameters(true);
        }

        public void SetKeyPair(DsaPublicKey key)
        {
            localKey = key;
        }

        public override void SetRemoteValueBytes(byte[] encoded)
        {
            // An uncompressed point is one leading byte followed by X and Y of equal length, so a
            // 65-byte input gives two 32-byte halves.
            int num = (encoded.Length - 1) / 2;
            byte[] array = new byte[num];
            byte[] array2 = new byte[num];
            EcdsaCng2.SplitUncompressedPoint(encoded, ref array, ref array2);
            SetPublicPoint(array, array2);
        }

        public void SetPublicPoint(byte[] x, byte[] y)
        {
            peerKey.publicX = x;
            peerKey.publicY = y;
            // KeySizeBits is set to the byte length of X, or 0 when X is null.
            base.KeySizeBits = x == null ? 0 : x.Length;
        }

        /// <summary>
        /// Creates the peer key holder on first use and leaves any stored point in place on later
        /// calls.
        /// </summary>
        public void SetCurve(int namedGroup)
        {
            if (peerKey == null)
            {
                peerKey = new DsaPublicKey();
            }
            peerKey.curveId = namedGroup;
        }

        public void SelectCurve(int tlsCurveId, bool storeCurveId)
        {
            int namedGroup = ToInternalCurveId(tlsCurveId);
            SetCurve(namedGroup);
            if (storeCurveId)
            {
                // Keeps the wire id, not the internal one, in ExactSizeBits.
                ExactSizeBits = tlsCurveId;
            }
        }

        /// <summary>
        /// Returns the wire id of the peer key's curve and throws for an internal id that has no
        /// mapping.
        /// </summary>
        public int GetGeneratorBytes()
        {
            return ToWireCurveId(peerKey.curveId);
        }

        /// <summary>
        /// Inverse of ToInternalCurveId: internal 19 to 32 give wire 1 to 14, 7 to 14 give 15 to
        /// 22, 0 to 2 give 23 to 25, and 80 gives 65281.
        /// </summary>
        public static int ToWireCurveId(int namedGroup)
        {
            switch (namedGroup)
            {
            default:
                throw new CodedException("Unknown ECC curve id.");
            case 19:
                return 1;
            case 20:
                return 2;
            case 21:
                return 3;
            case 22:
                return 4;
            case 23:
                return 5;
            case 24:
                return 6;
            case 25:
                return 7;
            case 26:
                return 8;
            case 27:
                return 9;
            case 28:
                return 10;
            case 29:
                return 11;
            case 30:
                return 12;
            case 31:
                return 13;
            case 32:
                return 14;
            case 7:
                return 15;
            case 8:
                return 16;
            case 9:
                return 17;
            case 10:
                return 18;
            case 11:
                return 19;
            case 12:
                return 20;
            case 13:
                return 21;
            case 14:
                return 22;
            case 0:
                return 23;
            case 1:
                return 24;
            case 2:
                return 25;
            case 80:
                return 65281;
            }
        }

        /// <summary>
        /// Both 65281 and 65282 map to 80, and the reverse table returns only 65281, so wire id
        /// 65282 comes back as 65281 after a round trip.
        /// </summary>
        public static int ToInternalCurveId(int tlsEccCurveId)
        {
            switch (tlsEccCurveId)
            {
            default:
                throw new CodedException("Unknown TLS ECC curve id.");
            case 1:
                return 19;
            case 2:
                return 20;
            case 3:
                return 21;
            case 4:
                return 22;
            case 5:
                return 23;
            case 6:
                return 24;
            case 7:
                return 25;
            case 8:
                return 26;
            case 9:
                return 27;
            case 10:
                return 28;
            case 11:
                return 29;
            case 12:
                return 30;
            case 13:
                return 31;
            case 14:
                return 32;
            case 15:
                return 7;
            case 16:
                return 8;
            case 17:
                return 9;
            case 18:
                return 10;
            case 19:
                return 11;
            case 20:
                return 12;
            case 21:
                return 13;
            case 22:
                return 14;
            case 23:
                return 0;
            case 24:
                return 1;
            case 25:
                return 2;
            case 65281:
                return 80;
            case 65282:
                return 80;
            }
        }
    }
}

/*
 * Wraps one X509Store and works on the certificates in it. It looks certificates up by issuer and
 * serial, subject, friendly name, public key or encoded bytes, reports their fields, and walks
 * issuer chains across user and machine stores. It also adds and removes certificates, exports
 * keys and PFX data, and signs a new certificate built from a parsed request. OpenStore must run
 * before the other members, because almost all of them enumerate certStore. The state holder
 * carries values between calls: OpenStore saves the password, FindCertificate saves the searched
 * subject, a copy of the encoded bytes and its result, and ImportPrivateKeyXml and ExportPfx read
 * them back. Most lookups scan the whole store and keep the last matching certificate.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    /// <summary>
    /// Implements ICertificateStore over a single store handle; disposal through the DeferredResult
    /// base closes that handle.
    /// </summary>
    internal sealed class CertificateStoreHandler : DeferredResult, ICertificateStore
    {
        /// <summary>
        /// Assigned by OpenStore and set to null by CloseStore; every member that enumerates or
        /// adds to it needs OpenStore to have run first.
        /// </summary>
        private X509Store certStore;
        /// <summary>
        /// Shared across calls. Description holds the OpenStore password, Label and Payload hold
        /// the subject and copied bytes from the last FindCertificate, and Context holds that
        /// call's result.
        /// </summary>
        private ScriptBuilder.StateHolder state;

        /// <summary>
        /// Runs once per type, before the first instance is created, so the resolver is registered
        /// before any certificate work starts.
        /// </summary>
        static CertificateStoreHandler()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Closes the store only on explicit disposal and leaves finalizer-driven cleanup to the
        /// base class, which is called in both cases.
        /// </summary>
        public override void DisposeManaged(bool disposing)
        {
            if (disposing)
                CloseStore();
            base.DisposeManaged(disposing);
        }

        /// <summary>
        /// A storeLocation of 0 selects the current user's stores, and any other value, such as 1
        /// or -3, selects the local machine. The password is not used to open the store; it is kept
        /// in state for CreateSignedToken and for loading the generated PFX in the install methods.
        /// </summary>
        public void OpenStore(int storeLocation, byte[] storeName, string password)
        {
            state.Description = password;
            certStore = new X509Store(ByteConverter.ToStoreName(storeName), storeLocation == 0 ? StoreLocation.CurrentUser : StoreLocation.LocalMachine);
            certStore.Open(OpenFlags.ReadWrite);
        }

        /// <summary>
        /// A second call does nothing, because the field is reset to null after the first close;
        /// this lets DisposeManaged run after a manual close.
        /// </summary>
        public void CloseStore()
        {
            if (certStore != null)
            {
                certStore.Close();
                certStore = null;
            }
        }

        /// <summary>
        /// Delegates to FindCertificate with fixed issuer and serial strings. When both of those
        /// are non-empty, only the issuer-and-serial rule there can select a certificate, whatever
        /// the subject and bytes are.
        /// </summary>
        public ProviderOptions3 ImportCertificateBytes(string subject, byte[] encodedCert)
        {
            return (ProviderOptions3)FindCertificate(ResponseParser.DecodeStringAlternate(0, 333513042, 'Ä'),
                ResponseParser.DecodeStringAlternate(8, 333513050, 'È'), subject, encodedCert);
        }

        /// <summary>
        /// Searches by issuer and serial, passing a fixed subject and no encoded bytes.
        /// </summary>
        public ProviderOptions3 ImportCertificateFile(string issuer, string serialNumber)
        {
            return FindCertificate(issuer, serialNumber, ResponseParser.DecodeStringAlternate(7, 333513045, 'Ï'), null) as ProviderOptions3;
        }

        /// <summary>
        /// Scans every certificate in the open store and fills a fresh ProviderOptions3 from the
        /// last one that matched. issuer, serialNumber and subject must be non-null, because their
        /// lengths are read for each certificate.
        /// </summary>
        public ProviderOptions3 FindCertificate(string issuer, string serialNumber, string subject, byte[] encodedCert)
        {
            X509Certificate2 crt = null;
            // Saved so that ImportPrivateKeyXml and ExportPfx can later search by the same subject
            // and bytes; those methods depend on this call coming first.
            state.Label = subject;
            state.Payload = ByteConverter.CopyBytes(encodedCert);
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                X509Certificate2 current = x509CertEnum.Current;
                // When both issuer and serial are given, they are the only criteria; subject and
                // byte matching are skipped for every certificate, not just as a fallback.
                if (issuer.Length > 0 && serialNumber.Length > 0)
                {
                    // Both fields are compared ordinal and case-insensitive, so the serial "0a1b"
                    // matches "0A1B".
                    if (string.Equals(issuer, current.Issuer, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(serialNumber, current.SerialNumber, StringComparison.OrdinalIgnoreCase))
                        crt = current;
                }
                else if (subject.Length > 0 && string.Equals(subject, current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = current;
                else if (crt == null && subject.Length > 0 && ConfigTables.ContainsItem(subject, current.Subject))
                    crt = current;
                else if (ByteConverter.BytesEqual(ConfigTables.DecodeBytes(encodedCert), current.Export(X509ContentType.Cert)))
                    crt = current;
            }

            // A new result is stored even when nothing matched, so callers get an empty object
            // rather than null, and ImportPrivateKeyXml finds a Context after any FindCertificate
            // call.
            state.Context = new ProviderOptions3();
            if (crt != null)
            {
                state.Context.SetBlob(ByteConverter.CopyBytes(crt.RawData));
                // Title and Author receive the formatted NotBefore and NotAfter dates, because
                // that is what GetIssuerName and GetSubjectName return.
                state.Context.SetTitle(GetIssuerName(crt));
                state.Context.SetAuthor(GetSubjectName(crt));
                state.Context.SetTags(GetExtensions(crt));
                // Description and Code hold the issuer and subject with their components reordered
                // by FormatName.
                state.Context.SetDescription(FormatName(crt.Issuer));
                state.Context.SetSource(GetFriendlyName(crt));
                state.Context.SetNotes(GetKeyAlgorithm(crt));
                // Revision holds the public key size in bits, for example 2048 for a 2048-bit RSA
                // key.
                state.Context.SetRevision(crt.PublicKey.Key.KeySize);
                state.Context.SetLabel(crt.SerialNumber);
                state.Context.SetOwner(GetAlgorithmOid(crt));
                state.Context.SetCode(FormatName(crt.Subject));
                // Summary, Keyword and Comment are three texts computed by
                // ConfigTables.ComputeMd5Text over the same raw bytes, each with a different first
                // argument.
                state.Context.SetSummary(ConfigTables.ComputeMd5Text(ReturnValueCommand.DecodeTableEntry(1079458853, 24, 8, 1L), crt.RawData));
                state.Context.SetKeyword(ConfigTables.ComputeMd5Text(ReturnValueCommand.DecodeTableEntry(1079448481, 0, 2, 6L), crt.RawData));
                state.Context.SetComment(ConfigTables.ComputeMd5Text(ResponseParser.DecodeStringAlternate(5, 333546368, '='), crt.RawData));
                // Name receives the version-based text from GetSignatureAlgorithm, and Path the
                // raw friendly name, which may be empty, unlike Source.
                state.Context.SetName(GetSignatureAlgorithm(crt));
                state.Context.SetPath(crt.FriendlyName);
            }
            return state.Context;
        }

        /// <summary>
        /// Splits a distinguished name on a separator and rebuilds it with its components in
        /// reverse order, trimming commas from each one. Each part is placed in front of everything
        /// built so far: with parts P1 and P2 and a starting value S, the result is P2 + joiner +
        /// P1 + joiner + S. When S is empty, the result is P2 + joiner + P1.
        /// </summary>
        private string FormatName(string name)
        {
            string[] parts = name.Split(new string[] { ResponseParser.DecodeStringAlternate(8, 333517654, '\u0091') },
                StringSplitOptions.RemoveEmptyEntries);
            name = ResponseParser.DecodeStringAlternate(2, 333513040, 'å');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (name.Length > 0)
                    name = part.Trim(new char[] { ',' }) + ResponseParser.DecodeStringAlternate(3, 333517661, 'Y') + name;
                else
                    name = part.Trim(new char[] { ',' }) + name;
            }
            return name;
        }

        /// <summary>
        /// Raw handles are not supported: this getter and SetHandle always throw ProtocolException
        /// with code 702.
        /// </summary>
        public nint GetHandle()
        {
            throw new ProtocolException(702, nsoftware.IPWorks.ECertMgr.DecodeText(15, 2, 675223575));
        }

        public void SetHandle(nint handle)
        {
            throw new ProtocolException(702, nsoftware.IPWorks.ECertMgr.DecodeText(4, 2, 675223575));
        }

        /// <summary>
        /// Always returns -1.
        /// </summary>
        public int GetInvalidIndex()
        {
            int certCount = -1;
            return certCount;
        }

        /// <summary>
        /// Returns the certificate whose friendly name or subject equals hash, ignoring case,
        /// followed by its issuers. If several certificates match, the last one wins; if none does,
        /// the result is an empty array.
        /// </summary>
        public Certificate[] GetMatchingCertificates(string hash)
        {
            JavaVector certBytes = new JavaVector();

            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                if (string.Equals(hash, x509CertEnum.Current.FriendlyName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(hash, x509CertEnum.Current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = x509CertEnum.Current;
            }
            if (crt != null)
            {
                // The matched certificate is added first, so the array runs from it toward its
                // root.
                byte[] certData = ByteConverter.LoadBytesFromSource(crt.RawData, ResponseParser.DecodeStringFromTable(4, 851946230, '\u001A'));
                certBytes.Add(new Certificate(certData));
                AddIssuerChain(crt, certBytes);
            }

            return (Certificate[])certBytes.ToArray(typeof(Certificate));
        }

        /// <summary>
        /// Appends the issuer of crt, then recurses from that issuer until it reaches a self-signed
        /// certificate or finds no issuer. The current user's stores are searched before the local
        /// machine's, using the store lists from CertificateBuilder.
        /// </summary>
        private void AddIssuerChain(X509Certificate2 crt, JavaVector certBytes)
        {
            string subject = crt.Subject;
            string issuer = crt.Issuer;
            // A certificate whose subject equals its issuer is treated as a root and ends the
            // recursion.
            if (string.Equals(subject, issuer, StringComparison.OrdinalIgnoreCase))
                return;

            DeferredResult local = new CertificateBuilder((object)null, new object());
            string[] storeNames = ByteConverter.SplitTextFull(((CertificateBuilder)local).GetUserStoreNames(),
                DaemonDataSourceFactory.ResolveName('â', 6, 1485138184, typeof(MelmeTro.FileOps.Create)), true, false);
            for (int iLocLoop = 0; iLocLoop < storeNames.Length; iLocLoop++)
            {
                X509Store store = new X509Store(storeNames[iLocLoop], StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator x509CertEnum = store.Certificates.GetEnumerator();
                while (x509CertEnum.MoveNext())
                {
                    X509Certificate2 current = x509CertEnum.Current;
                    if (string.Equals(issuer, current.Subject, StringComparison.OrdinalIgnoreCase))
                    {
                        byte[] issuerData = ByteConverter.LoadBytesFromSource(current.RawData, ResponseParser.DecodeStringFromTable(0, 851946226, 'x'));
                        store.Close();
                        // A subject match alone is not enough: the candidate is added only if
                        // ConfigTables.VerifySignature accepts crt against it. The first candidate
                        // that passes ends this level after its own chain has been added.
                        if (ConfigTables.VerifySignature(crt.RawData, issuerData))
                        {
                            certBytes.Add(new Certificate(issuerData));
                            AddIssuerChain(current, certBytes);
                            return;
                        }
                    }
                }
                store.Close();
            }

            // The local machine's stores are reached only when no current-user store returned,
            // that is, when no verified issuer was found there.
            storeNames = ByteConverter.SplitTextFull(((CertificateBuilder)local).GetMachineStoreNames(),
                DaemonDataSourceFactory.ResolveName('²', 4, 1485138186, typeof(EvdeFen.Functions.CONCAT)), true, false);
            for (int iLocLoop = 0; iLocLoop < storeNames.Length; iLocLoop++)
            {
                X509Store store = new X509Store(storeNames[iLocLoop], StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator x509CertEnum = store.Certificates.GetEnumerator();
                while (x509CertEnum.MoveNext())
                {
                    X509Certificate2 current = x509CertEnum.Current;
                    if (string.Equals(issuer, current.Subject, StringComparison.OrdinalIgnoreCase))
                    {
                        byte[] issuerData = ByteConverter.LoadBytesFromSource(current.RawData, ResponseParser.DecodeStringFromTable(0, 851946226, '¿'));
                        store.Close();
                        if (ConfigTables.VerifySignature(crt.RawData, issuerData))
                        {
                            certBytes.Add(new Certificate(issuerData));
                            AddIssuerChain(current, certBytes);
                            return;
                        }
                    }
                }
                store.Close();
            }
        }

        /// <summary>
        /// Builds PFX bytes with ConfigTables.CreateSignedToken, passing the OpenStore password,
        /// then loads them as an exportable certificate whose key persists in the machine key set
        /// and adds it to the store.
        /// </summary>
        public void InstallCertificate(string privateKey, int flags, int nFlags, int pkNFlags,
            Certificate certBlob, ProviderOptions3 certInfo, JavaVector _listCA, string oid, int updateOrReplace, string password)
        {
            byte[] pfxBytes = (byte[])ConfigTables.CreateSignedToken(privateKey, flags, state.Description, nFlags, pkNFlags,
                certBlob, certInfo, _listCA, updateOrReplace, password);
            X509Certificate2 cert = null;
            // An empty OpenStore password loads the PFX with a null password rather than an empty
            // string.
            if (state.Description.Length <= 0)
                cert = new X509Certificate2(pfxBytes, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            else
                cert = new X509Certificate2(pfxBytes, state.Description, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            // The store is reopened for writing around the add and is left closed afterwards.
            certStore.Open(OpenFlags.ReadWrite);
            certStore.Add(cert);
            certStore.Close();
        }

        /// <summary>
        /// Performs the same steps as InstallCertificate, with the token built before the
        /// certificate variable is used.
        /// </summary>
        public void InstallCertificateWithKey(string privateKey, int flags, int nFlags, int pkNFlags,
            Certificate certBlob, ProviderOptions3 certInfo, JavaVector _listCA, string oid, int updateOrReplace, string password)
        {
            X509Certificate2 cert = null;
            byte[] pfxBytes = (byte[])ConfigTables.CreateSignedToken(privateKey, flags, state.Description, nFlags, pkNFlags,
                certBlob, certInfo, _listCA, updateOrReplace, password);
            if (state.Description.Length <= 0)
                cert = new X509Certificate2(pfxBytes, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            else
                cert = new X509Certificate2(pfxBytes, state.Description, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

            certStore.Open(OpenFlags.ReadWrite);
            certStore.Add(cert);
            certStore.Close();
        }

        /// <summary>
        /// Issues a signed certificate in text form from a certificate request. The issuer comes
        /// from the last FindCertificate subject, and the signing key is taken from the
        /// certificates in the store. FindCertificate must have run first, because state.Label,
        /// state.Payload and state.Context are all read here.
        /// </summary>
        public string ImportPrivateKeyXml(byte[] requestData, long serialNumber, int startOffset, int validity, string hashName)
        {
            byte[] requestBytes = ByteConverter.LoadBytesFromSource(requestData, ResponseParser.DecodeStringAlternate(4, 333552294, 'æ'));
            ChainedDecoder request = new ChainedDecoder();
            request.ParseBlock(requestBytes);
            CountingReader version = new CountingReader();
            // Sets the version field to 2.
            version.Checksum = 2;

            ChannelRouter2 cert = new ChannelRouter2();
            cert.ShellChannelRef.Version.Value = version;
            // The serial number is the long converted to bytes and wrapped as BigNumber4 with a
            // first argument of 1.
            cert.ShellChannelRef.SerialNumber.Payload = new BigNumber4(1, ByteConverter.Int64ToBytes(serialNumber)).ToByteArray();
            cert.ShellChannelRef.Signature.Algorithm.Text = TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlArgumentParser), 0, 1094134343);
            cert.ShellChannelRef.Issuer.Names = ConfigTables.ParseTree(state.Label);

            LabelItem notBefore = cert.ShellChannelRef.Validity.NotBefore;
            DateTime time = DateTime.UtcNow;
            // NotBefore is now (UTC) plus startOffset, and NotAfter is now plus startOffset plus
            // validity. Both are computed through DateOffsetCommand.AddOffset, so the units follow
            // that method.
            notBefore.Label = ConfigTables.FormatDate(DateOffsetCommand.AddOffset(ref time, startOffset, 777, '͑'));
            LabelItem notAfter = cert.ShellChannelRef.Validity.NotAfter;
            time = DateTime.UtcNow;
            time = DateOffsetCommand.AddOffset(ref time, startOffset, 860, '̄');
            notAfter.Label = ConfigTables.FormatDate(DateOffsetCommand.AddOffset(ref time, validity, 443, 'ǣ'));

            // The subject and the public key bits come from the request, so the new certificate
            // certifies the requester's key under the stored issuer.
            cert.ShellChannelRef.Subject = request.Pipeline.Subject;
            cert.ShellChannelRef.PublicKeyInfo.Algorithm.Algorithm.Text = ResponseParser.DecodeStringFromTable(3, 851920402, '5');
            cert.ShellChannelRef.PublicKeyInfo.KeyBits = request.Pipeline.PublicKeyInfo.KeyBits;
            cert.DefaultSink.Algorithm.Text = TDS.Core.TDS_Token.DecodeCachedString(typeof(MessageTable), 7, 1094134336);

            CompositeItem attributes = request.Pipeline.Attributes;
            // Extensions are copied only when the request attributes are a non-empty
            // ByteItemWriter; otherwise, the extensions block stays hidden.
            if (attributes is ByteItemWriter && ((ByteItemWriter)attributes).Count() > 0)
            {
                cert.ShellChannelRef.Extensions.IsVisible = true;
                CompositeItem extensions = ConfigTables.ReadRecords((ByteItemWriter)attributes);
                cert.ShellChannelRef.Extensions.Payload = ((BufferedCodecFactory)extensions).GetBytes();
            }

            // The private key is looked up by the friendly name or subject saved in Context by
            // FindCertificate, and the public key by the saved subject and bytes. If neither is
            // found, the method returns null and nothing is signed.
            IChildLinked privateKey = (IChildLinked)ReadRsaKey(state.Context.GetSource(), state.Description);
            INodeLinked publicKey = (INodeLinked)ReadKeyPair(state.Label, state.Payload);
            if (privateKey == null && publicKey == null)
                return null;

            RSAParameters rsaParameters = default(RSAParameters);
            // Modulus and exponent are first taken from the public key when ImportPrivateKey finds
            // a match. When the private-key certificate has a key, its values overwrite them and
            // add D, plus the CRT parts if the key exposes them.
            if (ImportPrivateKey(state.Label, state.Payload).Length > 0)
            {
                rsaParameters.Modulus = ToBytes(publicKey.GetSibling());
                rsaParameters.Exponent = ToBytes(publicKey.GetNodeLink());
            }
            if (HasPrivateKey(state.Context.GetSource()))
            {
                rsaParameters.Modulus = ToBytes(privateKey.GetSibling());
                rsaParameters.D = ToBytes(privateKey.GetChildLink());
                if (privateKey is IFullNode)
                {
                    IFullNode fullKey = (IFullNode)privateKey;
                    rsaParameters.Exponent = ToBytes(fullKey.GetFullA());
                    rsaParameters.P = ToBytes(fullKey.GetFullB());
                    rsaParameters.Q = ToBytes(fullKey.GetFullC());
                    rsaParameters.DP = ToBytes(fullKey.GetFullD());
                    rsaParameters.DQ = ToBytes(fullKey.GetFullE());
                    rsaParameters.InverseQ = ToBytes(fullKey.GetFullF());
                }
            }

            RsaSigner signer = new RsaSigner();
            signer.ImportParameters(rsaParameters);
            // Only the to-be-signed part is signed, using the hash that CryptoFactory creates for
            // hashName.
            byte[] signature = signer.SignData(cert.ShellChannelRef.GetBytes(), (object)CryptoFactory.GetInstance().CreateHash(hashName));
            // A signature whose first byte is non-zero gets one zero byte in front. For example, a
            // 256-byte signature starting with 0x5A is stored as 257 bytes, while one already
            // starting with 0x00 is stored unchanged.
            if (signature == null || signature.Length <= 0 || signature[0] == 0)
            {
                cert.Control.Payload = signature;
            }
            else
            {
                byte[] paddedSignature = new byte[signature.Length + 1];
                Array.Copy(signature, 0, paddedSignature, 1, signature.Length);
                cert.Control.Payload = paddedSignature;
            }

            // The encoded certificate is passed through LoadBytesFromSource and returned as a
            // string.
            return ByteConverter.BytesToString(ByteConverter.LoadBytesFromSource(cert.GetBytes(), ResponseParser.DecodeStringFromTable(1, 851946227, 'ü')));
        }

        public void CreateKeyContainer(byte[] certData, string containerName, string providerName, int keyNumber)
        {
            // ParseErrorCode takes providerName by reference, so it can change the name used for
            // both CspParameters instances as well as return the provider type.
            uint providerType = NativeHandle.ParseErrorCode(ref providerName);
            CspKeyContainerInfo containerInfo = new CspKeyContainerInfo(new CspParameters((int)providerType, providerName, containerName));
            // The container must already exist and be accessible; otherwise, ProtocolException 221
            // is thrown before any key is opened.
            if (!containerInfo.Accessible)
                throw new ProtocolException(221, ConnectionOption.DecodeString(9, 1116059641, 4));

            CspParameters cspParams = new CspParameters((int)providerType, providerName, containerName);
            cspParams.KeyNumber = keyNumber;
            RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(cspParams);

            byte[] certBytes = ByteConverter.LoadBytesFromSource(certData, ResponseParser.DecodeStringFromTable(0, 851946226, '·'));
            X509Certificate2 cert = new X509Certificate2(certBytes);
            // With a named container, the certificate's public key must equal the container's
            // public key blob, or ProtocolException 282 is thrown and nothing is added.
            if (!ByteConverter.IsNullOrEmptyText(containerName))
            {
                RSACryptoServiceProvider certKey = cert.PublicKey.Key as RSACryptoServiceProvider;
                if (!ByteConverter.BytesEqual(certKey.ExportCspBlob(false), rsaKey.ExportCspBlob(false)))
                    throw new ProtocolException(282, DaemonDataSourceFactory.ResolveName('\u0008', 8, 1485162510, typeof(ConnectionConfig4)));
            }

            // The container's key becomes the certificate's private key, so the store entry is
            // linked to it when added.
            cert.PrivateKey = rsaKey;
            certStore.Open(OpenFlags.ReadWrite);
            certStore.Add(cert);
            certStore.Close();
        }

        /// <summary>
        /// Uses the same friendly-name-or-subject lookup as GetMatchingCertificates, where the last
        /// match wins. It returns false when no certificate matches, as well as when the match has
        /// no private key.
        /// </summary>
        public bool HasPrivateKey(string hash)
        {
            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                if (string.Equals(hash, x509CertEnum.Current.FriendlyName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(hash, x509CertEnum.Current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = x509CertEnum.Current;
            }
            if (crt == null)
                return false;
            return crt.HasPrivateKey;
        }

        /// <summary>
        /// Returns the CSP key container name of the last certificate whose friendly name or
        /// subject matches, or a fixed string when none does.
        /// </summary>
        public string GetKeyContainerName(string hash)
        {
            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                if (string.Equals(hash, x509CertEnum.Current.FriendlyName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(hash, x509CertEnum.Current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = x509CertEnum.Current;
            }
            if (crt == null)
                return ResponseParser.DecodeStringAlternate(7, 333513045, '8');
            // The explicit cast throws InvalidCastException when the public key object does not
            // implement ICspAsymmetricAlgorithm.
            return ((ICspAsymmetricAlgorithm)crt.PublicKey.Key).CspKeyContainerInfo.KeyContainerName;
        }

        /// <summary>
        /// Unlike the other lookups, this removes every certificate whose friendly name or subject
        /// matches, not just the last one.
        /// </summary>
        public void RemoveCertificate(string hash)
        {
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                X509Certificate2 current = x509CertEnum.Current;
                if (string.Equals(hash, current.FriendlyName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(hash, current.Subject, StringComparison.OrdinalIgnoreCase))
                    certStore.Remove(current);
            }
        }

        /// <summary>
        /// Despite its name, this returns the NotBefore date formatted with a fixed pattern.
        /// </summary>
        protected internal string GetIssuerName(X509Certificate2 crt)
        {
            return DateValue.FormatDate(crt.NotBefore, nsoftware.IPWorks.ECertMgr.DecodeText(10, 4, 675232929));
        }

        /// <summary>
        /// Despite its name, this returns the NotAfter date formatted with a fixed pattern.
        /// </summary>
        protected internal string GetSubjectName(X509Certificate2 crt)
        {
            return DateValue.FormatDate(crt.NotAfter, nsoftware.IPWorks.ECertMgr.DecodeText(2, 5, 675232928));
        }

        /// <summary>
        /// Copies each extension's OID value, raw bytes and critical flag into EncodedValue
        /// entries, in the certificate's own order.
        /// </summary>
        protected internal JavaVector GetExtensions(X509Certificate2 crt)
        {
            JavaVector extensionList = new JavaVector();
            X509ExtensionEnumerator extEnum = crt.Extensions.GetEnumerator();
            while (extEnum.MoveNext())
            {
                X509Extension ext = extEnum.Current;
                extensionList.Add(new EncodedValue(ext.Oid.Value, ext.RawData, ext.Critical));
            }
            return extensionList;
        }

        /// <summary>
        /// Falls back to the subject when the friendly name is empty, so the result is empty only
        /// if both are.
        /// </summary>
        protected internal string GetFriendlyName(X509Certificate2 crt)
        {
            string crtName = string.Empty;
            if (crt.FriendlyName.Length > 0)
                crtName = crt.FriendlyName;
            else
                crtName = crt.Subject;
            return crtName;
        }

        /// <summary>
        /// Finds a certificate by subject or encoded public key, using the same rules as
        /// ReadKeyPair, and returns its public key wrapped in an algorithm structure as text.
        /// Supported key algorithm OIDs are handled by the two branches below. A fixed string is
        /// returned when no certificate matches or the OID is not one of those two.
        /// </summary>
        public string ImportPrivateKey(string subject, byte[] publicKeyData)
        {
            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                X509Certificate2 current = x509CertEnum.Current;
                if (string.Equals(subject, current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = current;
                else if (crt == null && ConfigTables.ContainsItem(subject, current.Subject))
                    crt = current;
                else if (ByteConverter.BytesEqual(publicKeyData, current.PublicKey.EncodedKeyValue.RawData))
                    crt = current;
            }
            if (crt == null)
                return ResponseParser.DecodeStringAlternate(4, 333513046, 'x');

            string keyOid = crt.PublicKey.Oid.Value;
            if (string.Equals(keyOid, ResponseParser.DecodeStringFromTable(2, 851920403, '¦'), StringComparison.OrdinalIgnoreCase))
            {
                byte[] keyData = crt.GetPublicKey();
                // The key bytes are shifted right by one into a buffer one byte longer, so index 0
                // holds a zero byte ahead of the key.
                byte[] bitString = new byte[keyData.Length + 1];
                Array.Copy(keyData, 0, bitString, 1, keyData.Length);
                BufferDecoder keyInfo = new BufferDecoder();
                keyInfo.PrimaryCodec.Algorithm.Text = ResponseParser.DecodeStringFromTable(3, 851920402, '\u0087');
                keyInfo.SecondaryCodec.Payload = bitString;
                return ByteConverter.BytesToString(ByteConverter.LoadBytesFromSource(keyInfo.GetBytes(), ResponseParser.DecodeStringFromTable(8, 851931977, 'ª')));
            }
            // This branch also carries the certificate's encoded key parameters, parsed at level
            // 48, into the algorithm structure before encoding.
            if (string.Equals(keyOid, MIMEPart.DecodeText(null, 1, '\u001F', 278923184), StringComparison.OrdinalIgnoreCase))
            {
                BufferReader parameters = new BufferReader();
                parameters.SetLevel(48);
                parameters.ParseBlock(crt.PublicKey.EncodedParameters.RawData);
                byte[] keyData = crt.GetPublicKey();
                byte[] bitString = new byte[keyData.Length + 1];
                Array.Copy(keyData, 0, bitString, 1, keyData.Length);
                BufferDecoder keyInfo = new BufferDecoder();
                keyInfo.PrimaryCodec.Algorithm.Text = MIMEPart.DecodeText(null, 3, '0', 278923186);
                keyInfo.PrimaryCodec.Parameters.IsVisible = true;
                keyInfo.PrimaryCodec.Parameters.Level = 48;
                keyInfo.PrimaryCodec.Parameters = parameters;
                keyInfo.SecondaryCodec.Payload = bitString;
                return ByteConverter.BytesToString(ByteConverter.LoadBytesFromSource(keyInfo.GetBytes(), ReturnValueCommand.DecodeTableEntry(1079428950, 6, 3, 1L)));
            }
            return ResponseParser.DecodeStringAlternate(4, 333513046, 'x');
        }

        /// <summary>
        /// Maps the certificate's key algorithm OID to one of two labels, or to a default label for
        /// any other OID.
        /// </summary>
        protected internal string GetKeyAlgorithm(X509Certificate2 crt)
        {
            string publicKeyAlgorithmOid = crt.GetKeyAlgorithm();
            if (string.Equals(publicKeyAlgorithmOid, ResponseParser.DecodeStringFromTable(7, 851920406, '\u0005'), StringComparison.OrdinalIgnoreCase))
                return MelmeTro.Formatters.toitalic.DecodeText(991517447, 'c', 3);
            if (string.Equals(publicKeyAlgorithmOid, MIMEPart.DecodeText(null, 3, '\u001D', 278923186), StringComparison.OrdinalIgnoreCase))
                return MIMEPart.DecodeText(null, 6, '\'', 278923117);
            return ResponseParser.DecodeStringAlternate(6, 333513044, 'R');
        }

        /// <summary>
        /// Returns the signature algorithm OID as translated by ConfigTables.ResolveAlias2.
        /// </summary>
        protected internal string GetAlgorithmOid(X509Certificate2 crt)
        {
            return ConfigTables.ResolveAlias2(crt.SignatureAlgorithm.Value);
        }

        /// <summary>
        /// Despite its name, this chooses text by certificate version: 1, 2 and 3 each have their
        /// own string, and any other value gets a default.
        /// </summary>
        protected internal string GetSignatureAlgorithm(X509Certificate2 crt)
        {
            switch (crt.Version)
            {
                case 1:
                    return StringResolver.DecodeString(14L, null, 994091204, 7);
                case 2:
                    return MIMEPart.DecodeText(null, 3, 'ò', 278934959);
                case 3:
                    return TDS.Core.TDS_Token.DecodeCachedString(typeof(CountBigAggregate), 7, 1094133413);
                default:
                    return ResponseParser.DecodeStringAlternate(3, 333513041, 'c');
            }
        }

        /// <summary>
        /// Adds an entry to the builder for each certificate in the store, in store order. Each
        /// entry carries the processed bytes and the subject, issuer, MD5 thumbprint and version
        /// read back through Certificate.
        /// </summary>
        public void ExportCertificates(CertificateBuilder builder)
        {
            for (int i = 0; i < certStore.Certificates.Count; i++)
            {
                byte[] certData = ByteConverter.LoadBytesFromSource(certStore.Certificates[i].RawData, ResponseParser.DecodeStringFromTable(6, 851946228, 'T'));
                Certificate certBlob = new Certificate(certData);
                builder.AddEntry(certData, certBlob.GetSubject(), certBlob.GetIssuer(), certBlob.GetThumbprintMD5(), certBlob.GetCertificateVersion());
            }
        }

        /// <summary>
        /// Returns the private key of the last certificate whose friendly name or subject equals
        /// hash, rendered through a parsed format. It returns null when no certificate matches or
        /// the key is neither RSA nor DSA.
        /// </summary>
        public IKeyEncoder ReadRsaKey(string hash, string containerName)
        {
            IBytesProvider keyData;
            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                if (string.Equals(hash, x509CertEnum.Current.FriendlyName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(hash, x509CertEnum.Current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = x509CertEnum.Current;
            }
            if (crt == null)
                return null;

            if (crt.PrivateKey is RSA)
            {
                // ExportParameters(true) throws a CryptographicException when the private key
                // cannot be exported.
                RSAParameters rsaParams = ((RSA)crt.PrivateKey).ExportParameters(true);
                // The eight RSA values are passed in the order modulus, exponent, D, P, Q, DP, DQ,
                // InverseQ, which the parsed format must expect.
                SqlNode keyNode = new MultiPartExpression(new BigNumber4(1, rsaParams.Modulus), new BigNumber4(1, rsaParams.Exponent),
                    new BigNumber4(1, rsaParams.D), new BigNumber4(1, rsaParams.P), new BigNumber4(1, rsaParams.Q),
                    new BigNumber4(1, rsaParams.DP), new BigNumber4(1, rsaParams.DQ), new BigNumber4(1, rsaParams.InverseQ));
                SqlExpression2 keyFormat = (SqlExpression2)SqlExpression2.Parse(nsoftware.IPWorks.ECertMgr.DecodeText(8, 5, 675227300));
                keyData = keyFormat.Render(keyNode);
            }
            else if (crt.PrivateKey is DSA)
            {
                DSAParameters dsaParams = ((DSA)crt.PrivateKey).ExportParameters(true);
                // DSA keys pass X, P, Q and G, in that order.
                SqlNode keyNode = new SlotRangeNode(new BigNumber4(1, dsaParams.X), new BigNumber4(1, dsaParams.P),
                    new BigNumber4(1, dsaParams.Q), new BigNumber4(1, dsaParams.G));
                SqlExpression2 keyFormat = (SqlExpression2)SqlExpression2.Parse(ReturnValueCommand.DecodeTableEntry(1079441767, 14, 7, 13L));
                keyData = keyFormat.Render(keyNode);
            }
            else
                keyData = null;
            return (IKeyEncoder)keyData;
        }

        /// <summary>
        /// Finds a certificate by exact subject, then by partial subject while nothing has matched,
        /// then by encoded public key bytes, and returns its public key through a parsed format.
        /// Only keys exposed as RSACryptoServiceProvider or DSACryptoServiceProvider are handled;
        /// any other key type, or no match, gives null.
        /// </summary>
        public IKeyBlob ReadKeyPair(string subject, byte[] publicKeyData)
        {
            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                X509Certificate2 current = x509CertEnum.Current;
                if (string.Equals(subject, current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = current;
                else if (crt == null && ConfigTables.ContainsItem(subject, current.Subject))
                    crt = current;
                else if (ByteConverter.BytesEqual(publicKeyData, current.PublicKey.EncodedKeyValue.RawData))
                    crt = current;
            }
            if (crt == null)
                return null;

            if (crt.PublicKey.Key is RSACryptoServiceProvider)
            {
                RSAParameters rsaParams = ((RSACryptoServiceProvider)crt.PublicKey.Key).ExportParameters(false);
                BigNumber4 modulus = new BigNumber4(1, rsaParams.Modulus);
                BigNumber4 exponent = new BigNumber4(1, rsaParams.Exponent);
                SqlNode keyNode = new BinaryExpression(modulus, exponent);
                SqlExpression2 keyFormat = (SqlExpression2)SqlExpression2.Parse(nsoftware.IPWorks.ECertMgr.DecodeText(8, 4, 675227301));
                return (IKeyBlob)keyFormat.Visit(keyNode);
            }
            if (crt.PublicKey.Key is DSACryptoServiceProvider)
            {
                DSAParameters dsaParams = ((DSACryptoServiceProvider)crt.PublicKey.Key).ExportParameters(false);
                BigNumber4 y = new BigNumber4(1, dsaParams.Y);
                BigNumber4 p = new BigNumber4(1, dsaParams.P);
                BigNumber4 q = new BigNumber4(1, dsaParams.Q);
                BigNumber4 g = new BigNumber4(1, dsaParams.G);
                SqlNode keyNode = new TimeRangeNode(y, p, q, g);
                SqlExpression2 keyFormat = (SqlExpression2)SqlExpression2.Parse(ReturnValueCommand.DecodeTableEntry(1079441766, 13, 6, 11L));
                return (IKeyBlob)keyFormat.Visit(keyNode);
            }
            return null;
        }

        /// <summary>
        /// Exports the private key of the last certificate whose friendly name or subject equals
        /// hash as text. An RSA key becomes a structure holding version 0 and eight integers inside
        /// an outer wrapper with an algorithm identifier. A DSA key puts its domain values P, Q and
        /// G in the wrapper's parameters and X in its payload. Any other case returns a fixed
        /// string.
        /// </summary>
        public string ExportPrivateKey(string hash, string containerName)
        {
            X509Certificate2 crt = null;
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                if (string.Equals(hash, x509CertEnum.Current.FriendlyName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(hash, x509CertEnum.Current.Subject, StringComparison.OrdinalIgnoreCase))
                    crt = x509CertEnum.Current;
            }
            if (crt != null)
            {
                if (crt.PrivateKey is RSA)
                {
                    RSAParameters rsaParams = ((RSA)crt.PrivateKey).ExportParameters(true);
                    StateSerializer rsaKey = new StateSerializer();
                    // The inner RSA structure carries version 0 and the integers from modulus to
                    // InverseQ, with its Items section hidden.
                    rsaKey.Headers.Checksum = 0;
                    rsaKey.Body.Payload = new BigNumber4(1, rsaParams.Modulus).ToByteArray();
                    rsaKey.Footer.Payload = new BigNumber4(1, rsaParams.Exponent).ToByteArray();
                    rsaKey.Trailer.Payload = new BigNumber4(1, rsaParams.D).ToByteArray();
                    rsaKey.Prefix.Payload = new BigNumber4(1, rsaParams.P).ToByteArray();
                    rsaKey.Suffix.Payload = new BigNumber4(1, rsaParams.Q).ToByteArray();
                    rsaKey.Separator.Payload = new BigNumber4(1, rsaParams.DP).ToByteArray();
                    rsaKey.Terminator.Payload = new BigNumber4(1, rsaParams.DQ).ToByteArray();
                    rsaKey.Padding.Payload = new BigNumber4(1, rsaParams.InverseQ).ToByteArray();
                    rsaKey.Items.IsVisible = false;

                    BufferedStreamFilter keyInfo = new BufferedStreamFilter();
                    keyInfo.Header.Checksum = 0;
                    keyInfo.Encoder.Algorithm.Text = ResponseParser.DecodeStringFromTable(5, 851920404, '!');
                    keyInfo.Decoder.Payload = rsaKey.GetBytes();
                    keyInfo.Buffer.IsVisible = false;
                    return ByteConverter.BytesToString(ByteConverter.LoadBytesFromSource(keyInfo.GetBytes(), ResponseParser.DecodeStringFromTable(4, 851931988, '\u001B')));
                }
                if (crt.PrivateKey is DSA)
                {
                    DSAParameters dsaParams = ((DSA)crt.PrivateKey).ExportParameters(true);
                    FileWriter dsaDomain = new FileWriter();
                    dsaDomain.Primary.Payload = new BigNumber4(1, dsaParams.P).ToByteArray();
                    dsaDomain.Secondary.Payload = new BigNumber4(1, dsaParams.Q).ToByteArray();
                    dsaDomain.Tertiary.Payload = new BigNumber4(1, dsaParams.G).ToByteArray();
                    RequestMethodResolver dsaKey = new RequestMethodResolver();
                    dsaKey.Payload = new BigNumber4(1, dsaParams.X).ToByteArray();

                    BufferedStreamFilter keyInfo = new BufferedStreamFilter();
                    keyInfo.Header.Checksum = 0;
                    keyInfo.Encoder.Algorithm.Text = MIMEPart.DecodeText(null, 7, '¹', 278923190);
                    keyInfo.Encoder.Parameters.SetVisible(true);
                    keyInfo.Encoder.Parameters = dsaDomain;
                    keyInfo.Decoder.Payload = dsaKey.GetBytes();
                    keyInfo.Buffer.IsVisible = false;
                    return ByteConverter.BytesToString(ByteConverter.LoadBytesFromSource(keyInfo.GetBytes(),
                        TDS.Core.TDS_Token.DecodeCachedString(typeof(QuarterBoundsRange), 3, 1094133296)));
                }
            }
            return ResponseParser.DecodeStringAlternate(1, 333513043, 'E');
        }

        /// <summary>
        /// Exports as PFX the last certificate whose subject contains the subject saved by
        /// FindCertificate, or the last certificate in the store when that saved subject equals a
        /// fixed string. It returns DeferredResult.EmptyBytes when nothing matches, and an empty
        /// password is passed to Export as null.
        /// </summary>
        public byte[] ExportPfx(string password)
        {
            byte[] pfxBytes = DeferredResult.EmptyBytes;
            certStore.Open(OpenFlags.ReadWrite);
            X509Certificate2Enumerator x509CertEnum = certStore.Certificates.GetEnumerator();
            while (x509CertEnum.MoveNext())
            {
                X509Certificate2 current = x509CertEnum.Current;
                if (string.Equals(state.Label, ResponseParser.DecodeStringFromTable(7, 851956687, '-'), StringComparison.OrdinalIgnoreCase) ||
                    ConfigTables.ContainsItem(state.Label, current.Subject))
                    pfxBytes = current.Export(X509ContentType.Pfx, password.Length == 0 ? null : password);
            }
            certStore.Close();
            return pfxBytes;
        }

        /// <summary>
        /// Loads a certificate file, with its password or null when the password is empty, as
        /// exportable and persisted in the machine key set, and adds it to the store, which is
        /// closed afterwards.
        /// </summary>
        public void ImportCertificateFile2(string fileName, string fileNamePassword, string aliasName, int updateOrReplace)
        {
            certStore.Open(OpenFlags.ReadWrite);
            X509Certificate2 newCert = new X509Certificate2(File.ReadAllBytes(fileName),
                fileNamePassword.Length == 0 ? null : fileNamePassword,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
            certStore.Add(newCert);
            certStore.Close();
        }

        /// <summary>
        /// Converts a null number to null instead of throwing, so the RSA fields missing from a key
        /// stay unset in RSAParameters.
        /// </summary>
        private static byte[] ToBytes(BigNumber4 number)
        {
            if (number == null)
                return null;
            return number.ToByteArray();
        }
    }
}

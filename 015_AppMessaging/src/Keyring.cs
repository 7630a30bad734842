using System.Collections.Generic;
using System.IO;

namespace App.Messaging
{
   sealed class Keyring : CloneableBase
   {
      private const int PublicKeys = 1;
      private const int SecretKeys = 2;
      private PgpHandlerBase listener;
      private bool ignoreTrust;
      private ObjectList keys = new ObjectList();
      private ByteBuffer2 text = new ByteBuffer2();

      internal Keyring()
      {
         listener = null;
         ignoreTrust = false;
         ClearKeys();
      }

      public void LoadKeyring(string path, string publicFileName, string secretFileName)
      {
         ByteBuffer2 filePath = new ByteBuffer2();
         ByteBuffer2 data = new ByteBuffer2();
         ByteBuffer2 message = new ByteBuffer2();

         message.y("Starting to load keys from \"");
         message.w(path);
         message.w("\", secret key file name \"");
         message.w(secretFileName);
         message.w("\", public key file name \"");
         message.w(publicFileName);
         message.w("\"");
         LogInfo(message.B());

         // The store is emptied first, so a load replaces keys rather than adding to them, even
         // when both files turn out to be missing.
         ClearKeys();

         if (PgpHelper.IsRemotePath(path, publicFileName, secretFileName))
         {
            PgpHelper.AppendPath(path, publicFileName, filePath);
            if (PgpHelper.IsNetworkPath(filePath.B()) && !PgpHelper.IsUri(filePath.B()))
            {
               message.y("Starting to load all public keys from \"");
               message.w(filePath.B());
               message.w("\"");
               // Only a path that passes IsNetworkPath and is not a URI is read; anything else is
               // logged as missing and skipped, not raised.
               LogInfo(message.B());

               PgpHelper.ReadFileInto(filePath.B(), data);
               this.DecodeKeys(data);
            }
            else
            {
               message.y("Public keys file \"");
               message.w(filePath.B());
               message.w("\" not existed");
               LogInfo(message.B());
            }
            PgpHelper.AppendPath(path, secretFileName, filePath);
            if (PgpHelper.IsNetworkPath(filePath.B()) && !PgpHelper.IsUri(filePath.B()))
            {
               message.y("Starting to load all secret keys from \"");
               message.w(filePath.B());
               message.w("\"");
               LogInfo(message.B());

               PgpHelper.ReadFileInto(filePath.B(), data);
               this.DecodeKeys(data);
            }
            else
            {
               message.y("Secret keys file \"");
               message.w(filePath.B());
               message.w("\" not existed");
               LogInfo(message.B());
            }
         }
         else
         {
            // When IsRemotePath is false, path names one combined file holding public and secret
            // keys together.
            PgpHelper.ReadFileInto(path, data);
            this.DecodeKeys(data);
         }
         // An empty result is logged only; loading nothing is not an error.
         if (keys.F() <= 0)
         {
            this.LogDebug("No key found in keyring");
         }
      }

      /// <summary>
      /// Replaces the current keys with those decoded from the first length bytes of bytes.
      /// </summary>
      public void LoadKeyringFromData(byte[] bytes, int length)
      {
         ByteBuffer2 data = new ByteBuffer2();
         LogInfo("Starting to load keys from data");

         ClearKeys();
         data.p(bytes, length);

         this.DecodeKeys(data);
      }

      public ObjectList GetKeys()
      {
         return keys;
      }

      public void SetListener(PgpHandlerBase handler)
      {
         listener = handler;
      }
      public bool GetIgnoreTrust()
      {
         return ignoreTrust;
      }

      public void SetIgnoreTrust(bool value)
      {
         ignoreTrust = value;
      }

      /// <summary>
      /// Throws code 115 only when both files fail the check; one usable file is enough to pass.
      /// </summary>
      public void CheckKeyring(string path, string publicFileName, string secretFileName)
      {
         ByteBuffer2 filePath = new ByteBuffer2();
         ByteBuffer2 message = new ByteBuffer2();
         bool publicMissing = false;
         bool secretMissing = false;

         message.y("Starting to check keyring file \"");
         message.w(path);
         message.w("\", secret key file name \"");
         message.w(secretFileName);
         message.w("\", public key file name \"");
         message.w(publicFileName);
         message.w("\"");
         LogInfo(message.B());

         if (PgpHelper.IsRemotePath(path, publicFileName, secretFileName))
         {
            PgpHelper.AppendPath(path, publicFileName, filePath);
            if (!PgpHelper.IsNetworkPath(filePath.B()) || PgpHelper.IsUri(filePath.B()))
            {
               publicMissing = true;
            }
            message.y("Public keys file \"");
            message.w(filePath.B());
            message.w("\" ");
            message.w(publicMissing ? "not existed" : "OK");
            this.LogDebug(message.B());
            PgpHelper.AppendPath(path, secretFileName, filePath);
            message.y("Secret keys file \"");
            message.w(filePath.B());
            if (!PgpHelper.IsNetworkPath(filePath.B()) || PgpHelper.IsUri(filePath.B()))
            {
               secretMissing = true;
            }
            message.y("Secret keys file \"");
            message.w(filePath.B());
            message.w("\" ");
            message.w(secretMissing ? "not existed" : "OK");
            this.LogDebug(message.B());
         }
         else if (!PgpHelper.IsNetworkPath(path))
         {
            secretMissing = true;
            publicMissing = true;
         }

         if (publicMissing && secretMissing)
         {
            throw new CodedException(115, "Invalid Keyring file path");
         }
      }

      /// <summary>
      /// The kinds passed to SaveKeysToFile are bit flags: 1 is public, 2 is secret, and 3 writes
      /// both into one file.
      /// </summary>
      public void SaveKeyring(string path, string publicFileName, string secretFileName)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.y("Starting to save current keyring to \"");
         message.w(path);
         message.w("\"");
         LogInfo(message.B());
         try
         {
            if (PgpHelper.IsRemotePath(path, publicFileName, secretFileName))
            {
               ByteBuffer2 filePath = new ByteBuffer2();
               PgpHelper.AppendPath(path, publicFileName, filePath);
               SaveKeysToFile(filePath.B(), 1);
               PgpHelper.AppendPath(path, secretFileName, filePath);
               SaveKeysToFile(filePath.B(), 2);
            }
            else
            {
               SaveKeysToFile(path, 3);
            }
            LogInfo("Finished saving current keyring");
         }
         catch (IOException ex)
         {
            throw new CodedException(116, "Save keyring error: " + CodedException.GetMessage(ex));
         }
      }

      public void ImportKeyFromFile(string path, string publicFileName, string secretFileName, ByteBuffer2 keyId, bool importAll)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.y("Starting to import key \"");
         message.w(keyId.B());
         message.w("\" from file \"");
         message.w(path);
         message.w("\", secret key file name \"");
         message.w(secretFileName);
         message.w("\", public key file name \"");
         message.w(publicFileName);
         message.w("\"");
         LogInfo(message.B());

         // An empty id or "*" with importAll merges every key from the source; otherwise a single
         // key is loaded by id.
         if (importAll && (keyId.w() == 0 || keyId.wd("*")))
         {
            Keyring source = new Keyring();
            source.CheckKeyring(path, publicFileName, secretFileName);
            source.LoadKeyring(path, publicFileName, secretFileName);
            ObjectList sourceKeys = source.GetKeys();
            for (int index = 0; index < sourceKeys.F(); index++)
            {
               PgpKeyEditor key = (PgpKeyEditor)sourceKeys.s(index);
               // Once keyId is filled from the first key it is no longer empty or "*", so later
               // keys keep that first key's list in keyId.
               if (keyId.w() == 0 || keyId.wd("*"))
               {
                  keyId.u();
                  key.WriteSubkeyList(keyId);
               }
               this.MergeKey(key, keyId);
            }
         }
         else
         {
            PgpKeyEditor single = new PgpKeyEditor();
            single.LoadFromFiles(path, publicFileName, secretFileName, keyId.B());
            MergeKey(single, keyId);
         }
         LogInfo("Finished key importing");
      }

      /// <summary>
      /// Same rules as ImportKeyFromFile, with the source read from the first length bytes of
      /// bytes.
      /// </summary>
      public void ImportKeyFromData(byte[] bytes, int length, ByteBuffer2 keyId, bool importAll)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.y("Starting to import key \"");
         message.w(keyId.B());
         message.w("\" from data (length = ");
         message.M(length);
         message.w(")");
         LogInfo(message.B());

         if (importAll && (keyId.w() == 0 || keyId.wd("*")))
         {
            Keyring source = new Keyring();
            source.LoadKeyringFromData(bytes, length);
            ObjectList sourceKeys = source.GetKeys();
            for (int index = 0; index < sourceKeys.F(); index++)
            {
               PgpKeyEditor key = (PgpKeyEditor)sourceKeys.s(index);
               if (keyId.w() == 0 || keyId.wd("*"))
               {
                  keyId.u();
                  key.WriteSubkeyList(keyId);
               }
               this.MergeKey(key, keyId);
            }
         }
         else
         {
            PgpKeyEditor single = new PgpKeyEditor();
            single.LoadFromBytes(bytes, length, keyId.B());
            this.MergeKey(single, keyId);
         }
         LogInfo("Finished key importing");
      }

      public void DeleteKey(string keyId)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.y("Starting to delete key \"");
         message.w(keyId);
         message.w("\"");
         LogInfo(message.B());

         // An unknown id throws code 114 before the listener is notified or anything is removed.
         PgpKeyEditor key = FindKey(keyId);
         if (key == null)
         {
            throw new CodedException(114, PgpHelper.GetPgpPacketError(114));
         }
         this.NotifyKey(key, true, true);

         keys.Remove(key);

         LogInfo("The key is deleted");
      }

      /// <summary>
      /// Validation order sets which error code a caller sees first: user id 121, password 122,
      /// signing flag 124, hash 126, symmetric 125, then public key algorithm 109.
      /// </summary>
      public PgpKeyEditor CreateKey(string userId, string password, int keyLength, int subKeyLength, int keyFlags, string hashAlgorithm, string symmetricAlgorithm, string publicKeyAlgorithm, int validity, bool extendedOption)
      {
         bool legacy = false;
         ByteBuffer2 message = new ByteBuffer2();
         message.y("UserId: ");
         message.w(userId);
         message.w(", KeyLength: ");
         message.M(keyLength);
         message.w(", SubKeyLength: ");
         message.M(subKeyLength);
         message.w(", KeyFlags: ");
         message.M(keyFlags);
         message.w(", Signature algorithm: ");
         message.w(hashAlgorithm);
         message.w(", Symmetric algorithm: ");
         message.w(symmetricAlgorithm);
         message.w(", Public Key algorithm: ");
         message.w(publicKeyAlgorithm);
         message.M(keyLength);
         message.w(", Validity Time: ");
         message.M(validity);
         message.w(" sec");
         this.LogDebug(message.B());

         if (!PgpHelper.MatchesArmorHeader(userId))
         {
            throw new CodedException(121, PgpHelper.GetPgpPacketError(121));
         }
         else if (PgpHelper.IsNullOrEmpty(password))
         {
            throw new CodedException(122, PgpHelper.GetPgpPacketError(122));
         }
         else if ((keyFlags & 2) == 0)
         {
            throw new CodedException(124, "Key must support signing. KeyUsage flag must include 0x02.");
         }
         else if (!PgpHelper.ContainsByte(PgpConstants.PreferredCiphers, 7, PgpHelper.ParseHashAlgorithm(hashAlgorithm)))
         {
            message.y("Unsupported hash: ");
            message.w(hashAlgorithm);
            message.w(".");
            throw new CodedException(126, message.B());
         }
         else if (!PgpHelper.ContainsByte(PgpConstants.PreferredHashes, 8, PgpHelper.ParseSymmetricAlgorithm(symmetricAlgorithm)))
         {
            message.y("Unsupported symmetric algorithm: ");
            message.w(symmetricAlgorithm);
            message.w(".");
            throw new CodedException(125, message.B());
         }
         else
         {
            // The name is compared case-folded; "RSA-LEGACY" becomes plain RSA with the legacy
            // flag set.
            message.y(publicKeyAlgorithm);
            message.L();
            if (message.wd("RSA-LEGACY"))
            {
               publicKeyAlgorithm = "RSA";
               legacy = true;
            }
            if (!PgpHelper.ContainsByte(PgpConstants.PreferredPublicKeyTypes, 3, PgpHelper.ParsePublicKeyAlgorithm(publicKeyAlgorithm)))
            {
               message.y("Unsupported public key algorithm: ");
               message.w(publicKeyAlgorithm);
               message.w(".");
               throw new CodedException(109, message.B());
            }

            try
            {
               PgpKeyEditor created = PgpKeyEditor.CreateKeyRing(userId, password, keyFlags, PgpHelper.ParseHashAlgorithm(hashAlgorithm), PgpHelper.ParseSymmetricAlgorithm(symmetricAlgorithm), PgpHelper.ParsePublicKeyAlgorithm(publicKeyAlgorithm), keyLength, subKeyLength, validity, legacy, extendedOption);
               LogInfo("The key is created");

               // The listener sees the new key before it is added to the store.
               this.NotifyKey(created, true, true);

               keys.Add(created);
               return created;
            }
            catch (CryptoException ex)
            {
               throw new CodedException(ex, 124, "Cannot create key.");
            }
         }
      }

      public void ClearKeys()
      {
         keys.Clear();
      }

      /// <summary>
      /// kinds uses the same bits as EncodeKeys: 1 public, 2 secret, 3 both.
      /// </summary>
      private void SaveKeysToFile(string fileName, int kinds)
      {
         ByteBuffer2 data = new ByteBuffer2();
         ByteBuffer2 message = new ByteBuffer2();

         message.y("Starting to save all ");
         message.w(kinds == 2 ? "secret" : (kinds == 1 ? "public" : "public and secret"));
         message.w(" keys to \"");
         message.w(fileName);
         message.w("\"");
         LogInfo(message.B());

         EncodeKeys(kinds, data);
         // Close failures are swallowed so that they never replace an exception raised by the
         // write.
         FileOutputStream stream = null;
         try
         {
            stream = new FileOutputStream(fileName);
            stream.WriteBytes(data.F());
         }
         finally
         {
            if (stream != null)
            {
               try
               {
                  stream.Close();
               }
               catch (IOException)
               {
               }
            }
         }
      }

      /// <summary>
      /// Each key is written public ring first, then secret ring, which keeps the order stable for
      /// both 3 and split saves.
      /// </summary>
      private void EncodeKeys(int kinds, ByteBuffer2 output)
      {
         ObjectList rings = new ObjectList();
         ByteBuffer2 message = new ByteBuffer2();
         for (int index = 0; index < keys.F(); index++)
         {
            PgpKeyEditor key = (PgpKeyEditor)keys.s(index);
            message.y("Saving key: ");
            key.WriteSubkeyList(message);
            LogInfo(message.B());

            if ((kinds & 1) != 0)
            {
               this.NotifyKey(key, true, false);
               if (key.HasPublicKey())
               {
                  rings.Add(key.GetOrCreatePublicKey());
               }
            }

            if ((kinds & 2) != 0)
            {
               this.NotifyKey(key, false, true);
               if (key.HasSecretKey())
               {
                  rings.Add(key.GetSecretKeyRing());
               }
            }
         }
         PgpKeyRing.EncodeKeyRings(rings, output);
      }

      /// <summary>
      /// Empty or null input adds no keys. Armored input is unwrapped block by block and replaces
      /// data before binary parsing.
      /// </summary>
      private void DecodeKeys(ByteBuffer2 data)
      {
         if (data == null || data.w() <= 0)
         {
            return;
         }

         if (PgpHelper.IsOldFormatHeader(data.F()[0]))
         {
            this.LogDebug("Key file is ASCII armored, starting to decode");
            ArmoredStream armor = new ArmoredStream();
            ByteBuffer2 decoded = new ByteBuffer2();
            while (data.w() > 0)
            {
               armor.ParseArmor(data, true);
               decoded.y(armor.GetPayload(), armor.GetPayloadLength());
            }
            data.wJ(decoded);
         }

         ObjectList rings = new ObjectList();
         this.LogDebug("Starting to decode PGP keys");
         StringList errors = new StringList();
         PgpKeyRing.ParseKeyRings(data.F(), data.w(), rings, ignoreTrust, errors);

         // Parse errors do not stop the load; each one goes to the listener as code 117, or is
         // dropped when no listener is set.
         if (errors.Size() > 0)
         {
            for (int index = 0; index < errors.Size(); index++)
            {
               if (listener != null)
               {
                  listener.CC(117, errors.Get(index));
               }
            }
         }

         this.LogDebug("Starting to combine public and secret keys");

         CombineKeys(rings);
      }

      /// <summary>
      /// Public and secret rings that share a key identifier are joined into one editor; a ring
      /// with a revoked, absent primary always gets its own new entry.
      /// </summary>
      private void CombineKeys(ObjectList rings)
      {
         if (rings == null || rings.F() <= 0)
         {
            return;
         }

         ByteBuffer2 keyId = new ByteBuffer2();
         for (int index = 0; index < rings.F(); index++)
         {
            PgpKeyRing ring = (PgpKeyRing)rings.s(index);

            PgpKeyEditor key = null;
            if (ring.IsPrimaryAbsentRevoked())
            {
               this.LogDebug("Found a revocation certification");
               key = new PgpKeyEditor();
               this.keys.Add(key);
               key.SetPublicKeyRing(ring);
            }
            else
            {
               keyId.u();
               ring.WriteKeyIdentifier(keyId);
               key = FindKey(keyId.B());
               if (key == null)
               {
                  key = new PgpKeyEditor();
                  this.keys.Add(key);
               }

               if (ring.HasSecretKey())
               {
                  key.SetSecretKeyRing(ring);
                  this.NotifyKey(key, false, true);
               }
               else
               {
                  key.SetPublicKeyRing(ring);
                  this.NotifyKey(key, true, false);
               }
            }
         }
      }

      /// <summary>
      /// Merges into an existing key that has the same identity. A revocation with no matching key
      /// throws code 114 instead of being added.
      /// </summary>
      private void MergeKey(PgpKeyEditor key, ByteBuffer2 keyId)
      {
         ByteBuffer2 identity = new ByteBuffer2();
         key.WriteKeyIdentity(identity);
         PgpKeyEditor existing = FindKey(identity.B());

         if (existing != null)
         {
            if (key.IsPublicKeyRevoked())
            {
               existing.ApplyRevocationCertificate(key);
            }
            else
            {
               // kinds records which rings were replaced so that MergeKeyRings combines only
               // those.
               int kinds = 0;
               if (key.HasPublicKey())
               {
                  kinds |= 1;
                  existing.SetPublicKeyRing(key.GetOrCreatePublicKey());
               }
               if (key.HasSecretKey())
               {
                  kinds |= 2;
                  existing.SetSecretKeyRing(key.GetSecretKeyRing());
               }
               existing.MergeKeyRings(kinds);
            }
         }
         else
         {
            if (key.IsPublicKeyRevoked())
            {
               throw new CodedException(114, "Cannot find the key to revoke.");
            }
            keys.Add(key);
         }
      }

      private void LogInfo(string message)
      {
         if (listener != null)
         {
            listener.OnFingerprint(message);
         }
      }

      private void LogDebug(string message)
      {
         if (listener != null)
         {
            listener.OnPassphrase(message);
         }
      }

      private void LogWarning(string message)
      {
         if (listener != null)
         {
            listener.OnRevocation(message);
         }
      }

      private void NotifyKey(PgpKeyEditor key, bool publicPart, bool secretPart)
      {
         if (listener != null)
         {
            listener.ApplyOptions(key, publicPart, secretPart);
         }
      }

      /// <summary>
      /// An empty or null id, or "*", returns the first key. Otherwise the first key matching by
      /// revocation certificate or user id wins, and null means no match.
      /// </summary>
      internal PgpKeyEditor FindKey(string keyId)
      {
         ByteBuffer2 message = new ByteBuffer2();

         message.y("Trying find key \"");
         message.w(keyId);
         message.w("\"");
         LogInfo(message.B());

         if (keys == null || keys.F() <= 0)
         {
            return null;
         }

         if (PgpHelper.IsNullOrEmpty(keyId))
         {
            keyId = "*";
         }
         ByteBuffer2 pattern = new ByteBuffer2();
         pattern.y(keyId);
         if (pattern.wd("*"))
         {
            return (PgpKeyEditor)keys.s(0);
         }

         for (int index = 0; index < keys.F(); index++)
         {
            PgpKeyEditor key = (PgpKeyEditor)keys.s(index);
            if (key.HasRevocationCertificate(keyId) || key.ContainsUserId(keyId))
            {
               this.LogDebug("Key is found");
               return key;
            }
         }

         this.LogDebug("Cannot find specified key");

         return null;
      }

      /// <summary>
      /// Reuses one buffer, so the string from an earlier call is cleared here.
      /// </summary>
      public override string ToString()
      {
         text.u();
         for (int index = 0; index < keys.F(); index++)
         {
            PgpKeyEditor key = (PgpKeyEditor)keys.s(index);
            text.w(key.ToString());
         }

         return text.B();
      }

   }
}

/*
 * Holds an in-memory list of PgpKeyEditor entries and moves them to and from storage. Loading
 * clears the list and reads either one combined file or, when IsRemotePath holds, a separate
 * public and a separate secret file. DecodeKeys then parses the bytes into key rings, and
 * CombineKeys groups those rings into editors by identifier. Saving runs the reverse: EncodeKeys
 * collects public and/or secret rings according to the kinds bit flags, and SaveKeysToFile writes
 * them. Imports load into a throwaway Keyring, and MergeKey folds each key into this list; logging
 * and key notifications go to the optional listener and do nothing while it is null.
 */
using System.Collections.Generic;
using System.IO;

namespace App.Messaging
{
   sealed class Keyring : CloneableBase
   {
      /// <summary>
      /// Bit flags for the public and secret parts. The kinds arguments of SaveKeysToFile and
      /// EncodeKeys use the same values as literals, with 3 meaning both.
      /// </summary>
      private const int PublicKeys = 1;
      private const int SecretKeys = 2;
      /// <summary>
      /// Optional receiver of log messages, parse errors and key notifications; while it is null,
      /// every Log and NotifyKey call does nothing.
      /// </summary>
      private PgpHandlerBase listener;
      /// <summary>
      /// Passed to PgpKeyRing.ParseKeyRings on every decode, so it must be set before a load call
      /// to affect that load.
      /// </summary>
      private bool ignoreTrust;
      /// <summary>
      /// Ordered list of editors. FindKey returns the first match in this order, and a wildcard
      /// lookup returns element 0.
      /// </summary>
      private ObjectList keys = new ObjectList();
      /// <summary>
      /// Scratch buffer reused by ToString, so each call overwrites the text the previous call
      /// returned.
      /// </summary>
      private ByteBuffer2 text = new ByteBuffer2();

      internal Keyring()
      {
         listener = null;
         ignoreTrust = false;
         ClearKeys();
      }

      /// <summary>
      /// Replaces the current keys with those read from storage. With a remote path, the public and
      /// secret file names are joined to path with AppendPath and read one after the other into the
      /// same data buffer, each decoded before the next read. A file is read only when
      /// IsNetworkPath is true and IsUri is false; otherwise it is just logged as missing. Without
      /// a remote path, path itself is read as one combined file.
      /// </summary>
      public void LoadKeyring(string path, string publicFileName, string secretFileName)
      {
         ByteBuffer2 filePath = new ByteBuffer2();
         ByteBuffer2 data = new ByteBuffer2();
         ByteBuffer2 message = new ByteBuffer2();

         message.SetText("Starting to load keys from \"");
         message.AppendString(path);
         message.AppendString("\", secret key file name \"");
         message.AppendString(secretFileName);
         message.AppendString("\", public key file name \"");
         message.AppendString(publicFileName);
         message.AppendString("\"");
         LogInfo(message.GetText());

         // Clearing first keeps old and new keys from mixing. If a read throws partway through,
         // the list is left empty or holding only what was decoded so far.
         ClearKeys();

         if (PgpHelper.IsRemotePath(path, publicFileName, secretFileName))
         {
            PgpHelper.AppendPath(path, publicFileName, filePath);
            if (PgpHelper.IsNetworkPath(filePath.GetText()) && !PgpHelper.IsUri(filePath.GetText()))
            {
               message.SetText("Starting to load all public keys from \"");
               message.AppendString(filePath.GetText());
               message.AppendString("\"");
               LogInfo(message.GetText());

               PgpHelper.ReadFileInto(filePath.GetText(), data);
               this.DecodeKeys(data);
            }
            else
            {
               message.SetText("Public keys file \"");
               message.AppendString(filePath.GetText());
               message.AppendString("\" not existed");
               LogInfo(message.GetText());
            }
            PgpHelper.AppendPath(path, secretFileName, filePath);
            if (PgpHelper.IsNetworkPath(filePath.GetText()) && !PgpHelper.IsUri(filePath.GetText()))
            {
               message.SetText("Starting to load all secret keys from \"");
               message.AppendString(filePath.GetText());
               message.AppendString("\"");
               LogInfo(message.GetText());

               PgpHelper.ReadFileInto(filePath.GetText(), data);
               this.DecodeKeys(data);
            }
            else
            {
               message.SetText("Secret keys file \"");
               message.AppendString(filePath.GetText());
               message.AppendString("\" not existed");
               LogInfo(message.GetText());
            }
         }
         else
         {
            PgpHelper.ReadFileInto(path, data);
            this.DecodeKeys(data);
         }
         // An empty result is only logged, never thrown; rejecting unusable paths is left to
         // CheckKeyring.
         if (keys.Size() <= 0)
         {
            this.LogDebug("No key found in keyring");
         }
      }

      /// <summary>
      /// Clears the list and decodes the first length bytes of the array, with the same armor
      /// detection and combining as file loading.
      /// </summary>
      public void LoadKeyringFromData(byte[] bytes, int length)
      {
         ByteBuffer2 data = new ByteBuffer2();
         LogInfo("Starting to load keys from data");

         ClearKeys();
         data.SetFromStart(bytes, length);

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
      /// Validates paths without reading keys and throws code 115 only when both parts count as
      /// missing. With a remote path, each file counts as missing when IsNetworkPath is false or
      /// IsUri is true, the opposite of the test LoadKeyring uses before reading it. Otherwise both
      /// count as missing when path itself fails IsNetworkPath, so one present file is enough to
      /// pass.
      /// </summary>
      public void CheckKeyring(string path, string publicFileName, string secretFileName)
      {
         ByteBuffer2 filePath = new ByteBuffer2();
         ByteBuffer2 message = new ByteBuffer2();
         bool publicMissing = false;
         bool secretMissing = false;

         message.SetText("Starting to check keyring file \"");
         message.AppendString(path);
         message.AppendString("\", secret key file name \"");
         message.AppendString(secretFileName);
         message.AppendString("\", public key file name \"");
         message.AppendString(publicFileName);
         message.AppendString("\"");
         LogInfo(message.GetText());

         if (PgpHelper.IsRemotePath(path, publicFileName, secretFileName))
         {
            PgpHelper.AppendPath(path, publicFileName, filePath);
            if (!PgpHelper.IsNetworkPath(filePath.GetText()) || PgpHelper.IsUri(filePath.GetText()))
            {
               publicMissing = true;
            }
            message.SetText("Public keys file \"");
            message.AppendString(filePath.GetText());
            message.AppendString("\" ");
            message.AppendString(publicMissing ? "not existed" : "OK");
            this.LogDebug(message.GetText());
            PgpHelper.AppendPath(path, secretFileName, filePath);
            message.SetText("Secret keys file \"");
            message.AppendString(filePath.GetText());
            if (!PgpHelper.IsNetworkPath(filePath.GetText()) || PgpHelper.IsUri(filePath.GetText()))
            {
               secretMissing = true;
            }
            message.SetText("Secret keys file \"");
            message.AppendString(filePath.GetText());
            message.AppendString("\" ");
            message.AppendString(secretMissing ? "not existed" : "OK");
            this.LogDebug(message.GetText());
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
      /// Writes the current list. When IsRemotePath holds it writes two files, with kinds 1 and 2;
      /// otherwise it writes path alone with kinds 3, so public and secret rings share one file. An
      /// IOException is rethrown as code 116, and a failure on the secret file leaves the public
      /// file already written.
      /// </summary>
      public void SaveKeyring(string path, string publicFileName, string secretFileName)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.SetText("Starting to save current keyring to \"");
         message.AppendString(path);
         message.AppendString("\"");
         LogInfo(message.GetText());
         try
         {
            if (PgpHelper.IsRemotePath(path, publicFileName, secretFileName))
            {
               ByteBuffer2 filePath = new ByteBuffer2();
               PgpHelper.AppendPath(path, publicFileName, filePath);
               SaveKeysToFile(filePath.GetText(), 1);
               PgpHelper.AppendPath(path, secretFileName, filePath);
               SaveKeysToFile(filePath.GetText(), 2);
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

      /// <summary>
      /// Merges keys from storage into this list without clearing it. When importAll is set and
      /// keyId is empty or "*", a separate Keyring with no listener checks and loads the whole
      /// source, so its own loading logs nothing, and each key it holds is merged. CheckKeyring
      /// runs before loading, so an unusable path throws 115 before any read. Otherwise one key
      /// selected by keyId is loaded through LoadFromFiles and merged.
      /// </summary>
      public void ImportKeyFromFile(string path, string publicFileName, string secretFileName, ByteBuffer2 keyId, bool importAll)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.SetText("Starting to import key \"");
         message.AppendString(keyId.GetText());
         message.AppendString("\" from file \"");
         message.AppendString(path);
         message.AppendString("\", secret key file name \"");
         message.AppendString(secretFileName);
         message.AppendString("\", public key file name \"");
         message.AppendString(publicFileName);
         message.AppendString("\"");
         LogInfo(message.GetText());

         if (importAll && (keyId.CountBytes() == 0 || keyId.TextEquals("*")))
         {
            Keyring source = new Keyring();
            source.CheckKeyring(path, publicFileName, secretFileName);
            source.LoadKeyring(path, publicFileName, secretFileName);
            ObjectList sourceKeys = source.GetKeys();
            for (int index = 0; index < sourceKeys.Size(); index++)
            {
               PgpKeyEditor key = (PgpKeyEditor)sourceKeys.Get(index);
               // keyId is the caller's buffer. The first pass through this branch replaces its
               // empty or "*" text with that key's subkey list, so later passes find it non-empty
               // (unless WriteSubkeyList wrote nothing), and the caller sees that text afterwards.
               if (keyId.CountBytes() == 0 || keyId.TextEquals("*"))
               {
                  keyId.Reset();
                  key.WriteSubkeyList(keyId);
               }
               this.MergeKey(key, keyId);
            }
         }
         else
         {
            PgpKeyEditor single = new PgpKeyEditor();
            single.LoadFromFiles(path, publicFileName, secretFileName, keyId.GetText());
            MergeKey(single, keyId);
         }
         LogInfo("Finished key importing");
      }

      /// <summary>
      /// Works like ImportKeyFromFile but reads from the first length bytes of the array. The
      /// whole-keyring branch goes through LoadKeyringFromData on a throwaway Keyring and has no
      /// CheckKeyring step.
      /// </summary>
      public void ImportKeyFromData(byte[] bytes, int length, ByteBuffer2 keyId, bool importAll)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.SetText("Starting to import key \"");
         message.AppendString(keyId.GetText());
         message.AppendString("\" from data (length = ");
         message.AppendNumber(length);
         message.AppendString(")");
         LogInfo(message.GetText());

         if (importAll && (keyId.CountBytes() == 0 || keyId.TextEquals("*")))
         {
            Keyring source = new Keyring();
            source.LoadKeyringFromData(bytes, length);
            ObjectList sourceKeys = source.GetKeys();
            for (int index = 0; index < sourceKeys.Size(); index++)
            {
               PgpKeyEditor key = (PgpKeyEditor)sourceKeys.Get(index);
               if (keyId.CountBytes() == 0 || keyId.TextEquals("*"))
               {
                  keyId.Reset();
                  key.WriteSubkeyList(keyId);
               }
               this.MergeKey(key, keyId);
            }
         }
         else
         {
            PgpKeyEditor single = new PgpKeyEditor();
            single.LoadFromBytes(bytes, length, keyId.GetText());
            this.MergeKey(single, keyId);
         }
         LogInfo("Finished key importing");
      }

      /// <summary>
      /// Removes the key that FindKey returns and throws code 114 when there is none. Because
      /// FindKey treats an empty or "*" id as a wildcard, such an id removes the first key in the
      /// list. The listener is notified about both parts while the key is still in the list.
      /// </summary>
      public void DeleteKey(string keyId)
      {
         ByteBuffer2 message = new ByteBuffer2();
         message.SetText("Starting to delete key \"");
         message.AppendString(keyId);
         message.AppendString("\"");
         LogInfo(message.GetText());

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
      /// Validates the request, generates a ring through PgpKeyEditor.CreateKeyRing, notifies the
      /// listener and appends the result. Checks run in a fixed order and the first failure throws:
      /// user id 121, empty password 122, signing bit 124, hash 126, symmetric algorithm 125,
      /// public key algorithm 109. A CryptoException raised during generation becomes code 124,
      /// with the original exception passed along.
      /// </summary>
      public PgpKeyEditor CreateKey(string userId, string password, int keyLength, int subKeyLength, int keyFlags, string hashAlgorithm, string symmetricAlgorithm, string publicKeyAlgorithm, int validity, bool extendedOption)
      {
         bool legacy = false;
         ByteBuffer2 message = new ByteBuffer2();
         message.SetText("UserId: ");
         message.AppendString(userId);
         message.AppendString(", KeyLength: ");
         message.AppendNumber(keyLength);
         message.AppendString(", SubKeyLength: ");
         message.AppendNumber(subKeyLength);
         message.AppendString(", KeyFlags: ");
         message.AppendNumber(keyFlags);
         message.AppendString(", Signature algorithm: ");
         message.AppendString(hashAlgorithm);
         message.AppendString(", Symmetric algorithm: ");
         message.AppendString(symmetricAlgorithm);
         message.AppendString(", Public Key algorithm: ");
         message.AppendString(publicKeyAlgorithm);
         message.AppendNumber(keyLength);
         message.AppendString(", Validity Time: ");
         message.AppendNumber(validity);
         message.AppendString(" sec");
         this.LogDebug(message.GetText());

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
            message.SetText("Unsupported hash: ");
            message.AppendString(hashAlgorithm);
            message.AppendString(".");
            throw new CodedException(126, message.GetText());
         }
         else if (!PgpHelper.ContainsByte(PgpConstants.PreferredHashes, 8, PgpHelper.ParseSymmetricAlgorithm(symmetricAlgorithm)))
         {
            message.SetText("Unsupported symmetric algorithm: ");
            message.AppendString(symmetricAlgorithm);
            message.AppendString(".");
            throw new CodedException(125, message.GetText());
         }
         else
         {
            // The comparison is on the upper-cased text, so "rsa-legacy" also selects RSA and sets
            // the legacy argument of CreateKeyRing; any other value is checked exactly as given.
            message.SetText(publicKeyAlgorithm);
            message.ToUpper();
            if (message.TextEquals("RSA-LEGACY"))
            {
               publicKeyAlgorithm = "RSA";
               legacy = true;
            }
            if (!PgpHelper.ContainsByte(PgpConstants.PreferredPublicKeyTypes, 3, PgpHelper.ParsePublicKeyAlgorithm(publicKeyAlgorithm)))
            {
               message.SetText("Unsupported public key algorithm: ");
               message.AppendString(publicKeyAlgorithm);
               message.AppendString(".");
               throw new CodedException(109, message.GetText());
            }

            try
            {
               PgpKeyEditor created = PgpKeyEditor.CreateKeyRing(userId, password, keyFlags, PgpHelper.ParseHashAlgorithm(hashAlgorithm), PgpHelper.ParseSymmetricAlgorithm(symmetricAlgorithm), PgpHelper.ParsePublicKeyAlgorithm(publicKeyAlgorithm), keyLength, subKeyLength, validity, legacy, extendedOption);
               LogInfo("The key is created");

               // The listener sees the new key before it is in the list, and a failed creation
               // adds nothing.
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

      /// <summary>
      /// Only empties the list; listener and ignoreTrust keep their values.
      /// </summary>
      public void ClearKeys()
      {
         keys.Clear();
      }

      /// <summary>
      /// Encodes the selected parts and writes them to fileName. A write failure reaches the
      /// caller, while an IOException from Close is swallowed so it cannot replace that failure or
      /// undo a successful write.
      /// </summary>
      private void SaveKeysToFile(string fileName, int kinds)
      {
         ByteBuffer2 data = new ByteBuffer2();
         ByteBuffer2 message = new ByteBuffer2();

         message.SetText("Starting to save all ");
         message.AppendString(kinds == 2 ? "secret" : (kinds == 1 ? "public" : "public and secret"));
         message.AppendString(" keys to \"");
         message.AppendString(fileName);
         message.AppendString("\"");
         LogInfo(message.GetText());

         EncodeKeys(kinds, data);
         FileOutputStream stream = null;
         try
         {
            stream = new FileOutputStream(fileName);
            stream.WriteBytes(data.GetBuffer());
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
      /// Walks the keys in list order, adding the public ring when bit 1 of kinds is set and the
      /// secret ring when bit 2 is set, then encodes all collected rings in one pass. With kinds 3
      /// the output alternates public then secret for each key. The listener is notified for each
      /// selected part even when the key lacks it; a missing part is simply not added.
      /// </summary>
      private void EncodeKeys(int kinds, ByteBuffer2 output)
      {
         ObjectList rings = new ObjectList();
         ByteBuffer2 message = new ByteBuffer2();
         for (int index = 0; index < keys.Size(); index++)
         {
            PgpKeyEditor key = (PgpKeyEditor)keys.Get(index);
            message.SetText("Saving key: ");
            key.WriteSubkeyList(message);
            LogInfo(message.GetText());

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
      /// Parses raw keyring bytes and adds the result to the list; null or empty input returns at
      /// once. When the first byte passes IsOldFormatHeader, the data is treated as ASCII armor and
      /// unwrapped before parsing. Errors collected by ParseKeyRings do not stop decoding. Each is
      /// passed to the listener's CC with code 117, or dropped when there is no listener.
      /// </summary>
      private void DecodeKeys(ByteBuffer2 data)
      {
         if (data == null || data.CountBytes() <= 0)
         {
            return;
         }

         if (PgpHelper.IsOldFormatHeader(data.GetBuffer()[0]))
         {
            this.LogDebug("Key file is ASCII armored, starting to decode");
            ArmoredStream armor = new ArmoredStream();
            ByteBuffer2 decoded = new ByteBuffer2();
            while (data.CountBytes() > 0)
            {
               armor.ParseArmor(data, true);
               decoded.SetFromStart(armor.GetPayload(), armor.GetPayloadLength());
            }
            data.AppendBuffer(decoded);
         }

         ObjectList rings = new ObjectList();
         this.LogDebug("Starting to decode PGP keys");
         StringList errors = new StringList();
         PgpKeyRing.ParseKeyRings(data.GetBuffer(), data.CountBytes(), rings, ignoreTrust, errors);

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
      /// Groups parsed rings into editors. A ring for which IsPrimaryAbsentRevoked holds always
      /// gets a new editor, holding it as the public ring. Any other ring is looked up through
      /// FindKey by its WriteKeyIdentifier text, and a new editor is appended when none matches.
      /// The ring becomes the secret ring when HasSecretKey is true and the public ring otherwise,
      /// so a public and a secret ring that match the same editor end up paired.
      /// </summary>
      private void CombineKeys(ObjectList rings)
      {
         if (rings == null || rings.Size() <= 0)
         {
            return;
         }

         ByteBuffer2 keyId = new ByteBuffer2();
         for (int index = 0; index < rings.Size(); index++)
         {
            PgpKeyRing ring = (PgpKeyRing)rings.Get(index);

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
               keyId.Reset();
               ring.WriteKeyIdentifier(keyId);
               key = FindKey(keyId.GetText());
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
      /// Folds one loaded key into the list, matched by its WriteKeyIdentity text. A revoked key
      /// only applies its revocation certificate to the existing entry, and throws 114 when there
      /// is none, so a revocation never adds a key. Otherwise the existing entry takes whichever
      /// rings the new key has, and MergeKeyRings receives the flags for those parts: 1 for public
      /// only, 3 for both. An unknown key is appended as is.
      /// </summary>
      private void MergeKey(PgpKeyEditor key, ByteBuffer2 keyId)
      {
         ByteBuffer2 identity = new ByteBuffer2();
         key.WriteKeyIdentity(identity);
         PgpKeyEditor existing = FindKey(identity.GetText());

         if (existing != null)
         {
            if (key.IsPublicKeyRevoked())
            {
               existing.ApplyRevocationCertificate(key);
            }
            else
            {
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

      /// <summary>
      /// The three log helpers route by level to different listener callbacks: info to
      /// OnFingerprint, debug to OnPassphrase, warning to OnRevocation.
      /// </summary>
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

      /// <summary>
      /// Reports which parts of key are affected through the listener's ApplyOptions.
      /// </summary>
      private void NotifyKey(PgpKeyEditor key, bool publicPart, bool secretPart)
      {
         if (listener != null)
         {
            listener.ApplyOptions(key, publicPart, secretPart);
         }
      }

      /// <summary>
      /// An empty id becomes "*", and "*" returns the first key without any matching. Otherwise
      /// keys are tried in list order, and the first for which HasRevocationCertificate or
      /// ContainsUserId returns true for keyId is returned. Null comes back for an empty list or
      /// when nothing matches.
      /// </summary>
      internal PgpKeyEditor FindKey(string keyId)
      {
         ByteBuffer2 message = new ByteBuffer2();

         message.SetText("Trying find key \"");
         message.AppendString(keyId);
         message.AppendString("\"");
         LogInfo(message.GetText());

         if (keys == null || keys.Size() <= 0)
         {
            return null;
         }

         if (PgpHelper.IsNullOrEmpty(keyId))
         {
            keyId = "*";
         }
         ByteBuffer2 pattern = new ByteBuffer2();
         pattern.SetText(keyId);
         if (pattern.TextEquals("*"))
         {
            return (PgpKeyEditor)keys.Get(0);
         }

         for (int index = 0; index < keys.Size(); index++)
         {
            PgpKeyEditor key = (PgpKeyEditor)keys.Get(index);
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
      /// Concatenates each key's ToString with no separator.
      /// </summary>
      public override string ToString()
      {
         text.Reset();
         for (int index = 0; index < keys.Size(); index++)
         {
            PgpKeyEditor key = (PgpKeyEditor)keys.Get(index);
            text.AppendString(key.ToString());
         }

         return text.GetText();
      }

   }
}

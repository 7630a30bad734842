/*
 * Validates a runtime license for the component and reports its status. A static constructor
 * builds a shared VersionChecker from the host identifier and serial number when the type is first
 * used. License text flows from ValidateLicense through ValidateLicenseData to
 * ComputeVerification, which mixes a 17-byte key buffer and passes it with the text to base-class
 * checks. Any nonzero result falls through to CheckBetaExpiry, which only counts days to a fixed
 * date and throws once that date has passed. ReadLicense and ReadLicenseForEpoch find a license
 * file or embedded resource, parse an INI-style section and validate the stored keys, while
 * GetEditionName turns a five-character code inside a license string into a readable edition name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace App.Messaging {
  /// <summary>
  /// Holds only static members and shared state, so every caller in the process sees the same
  /// session and cached serial number.
  /// </summary>
  internal sealed class LicenseManager : LicenseValidator {
    /// <summary>
    /// Starts empty; ValidateLicenseData stores the expiry check's license string here when it is
    /// still empty, and GetSerialNumber treats null or empty as not yet known.
    /// </summary>
    private static string serialNumber;
    private const string ProductTag = "SMREA";
    private const char ProductCodeChar = 'E';
    private const string LicenseFileName = "System.Data.CData.GMOMakeShop.lic";
    private static VersionChecker session;
    private const string RegistryKey = "SOFTWARE\\CData\\RT\\SMREA";
    /// <summary>
    /// Each lookup falls back to a placeholder string on any exception, so type initialization does
    /// not fail on them. For example, once the expiry date has passed, GetSerialNumber throws and
    /// the serial becomes the placeholder, but the session is still built.
    /// </summary>
    static LicenseManager() {
      // Must be set before GetSerialNumber runs below, because that method reads this field first.
      serialNumber = "";
      string nodeId;
      try  {
        nodeId = LicenseValidator.GetHostIdentifier();
      } catch (Exception) {
        nodeId = "UnknownNodeId";
      }
      string serial;
      try  {
        serial = (LicenseManager.GetSerialNumber());
      } catch (Exception) {
        serial = "UnknownSerialNumber";
      }
      session = new VersionChecker(nodeId, serial, LicenseManager.ProductTag);
      // IsBetaKey returns false for every input, so as written the session keeps the enabled state
      // it was constructed with.
      if ((LicenseManager.IsBetaKey(serial))) {
        session.SetEnabled(false);
      }
    }
    internal static VersionChecker GetSession() {
      return LicenseManager.session;
    }
    /// <summary>
    /// Appends a NUL before UTF-8 conversion so the byte-level base routines see a terminated
    /// string. Null text becomes a null buffer, which ValidateLicenseData treats as result 18.
    /// </summary>
    internal static void ValidateLicense(int v, Type type, String licenseText, ref int licenseLen) {
      LicenseManager.ValidateLicenseData(v, type, ((licenseText == null) ? null : LicenseValidator.GetUtf8Bytes((licenseText + "\0"))), ref licenseLen);
    }
    /// <summary>
    /// A nonzero flag mixes the buffer in place with the 'R' and 'A' bytes; zero leaves it as it
    /// is, so UnmaskBuffer, which passes zero, does not change the bytes.
    /// </summary>
    private static void MaskIfRequested(byte[] license, int a) {
      if (a != 0) {
        LicenseValidator.MixKeyBytes(license, (byte)'R', (byte)'A');
      }
    }
    private static void MaskBuffer(byte[] license) {
      LicenseManager.MaskIfRequested(license, 1);
    }
    internal static void UnmaskBuffer(byte[] license) {
      LicenseManager.MaskIfRequested(license, 0);
    }
    internal static String GetLicenseInfo() {
      return LicenseManager.serialNumber;
    }
    /// <summary>
    /// Same NUL-terminated UTF-8 conversion as ValidateLicense; a null platform string yields 18
    /// from ComputeVerification.
    /// </summary>
    internal static int VerifyLicenseKey(int v, String rtPlatform) {
      return LicenseManager.ComputeVerification(v, ((rtPlatform == null) ? null : LicenseValidator.GetUtf8Bytes((rtPlatform + "\0"))));
    }
    /// <summary>
    /// Returns 0 only when both the key-data check and the product-code check return 0. Otherwise
    /// it returns the first nonzero code, or 18 for a null buffer.
    /// </summary>
    internal static int ComputeVerification(int v, byte[] rtPlatform) {
      if (rtPlatform == null) return 18;
      // A fresh zeroed 17-byte buffer is mixed by PrepareKeyBuffer before use, so the verification
      // always starts from the same prepared key.
      byte[] license = new byte[17];
      LicenseManager.PrepareKeyBuffer(license);
      int licenseLen = LicenseValidator.VerifyLicenseData(rtPlatform, license, v);
      if (licenseLen == 0) {
        // The product code passed here is the same 'E' held in ProductCodeChar.
        licenseLen = LicenseValidator.CheckProductCode(rtPlatform, 'E');
      }
      return licenseLen;
    }
    /// <summary>
    /// A zero verification result returns at once and leaves errCode untouched. Any other result
    /// runs the expiry check, which writes the remaining day count into errCode or throws once
    /// expired.
    /// </summary>
    internal static void ValidateLicenseData(int v, Type type, byte[] rtPlatform, ref int errCode) {
      int licenseLen = 18;
      if (rtPlatform != null) {
        licenseLen = LicenseManager.ComputeVerification(v, rtPlatform);
      }
      if (licenseLen == 0) {
        return;
      }
      String licVids = null;
      LicenseManager.GetExpiryStatusCounted(v, type, ref licenseLen, ref licVids, true, ref errCode);
      // Only the first successful call fills the cached serial number; later calls keep it while
      // it stays non-empty.
      if (LicenseManager.serialNumber == "") {
        LicenseManager.serialNumber = licVids;
      }
    }
    /// <summary>
    /// Identical to MaskIfRequested: a nonzero flag mixes the buffer, zero leaves it as it is.
    /// </summary>
    private static void PrepareIfRequested(byte[] license, int a) {
      if (a != 0) {
        LicenseValidator.MixKeyBytes(license, (byte)'R', (byte)'A');
      }
    }
    private static void PrepareKeyBuffer(byte[] license) {
      LicenseManager.PrepareIfRequested(license, 1);
    }
    /// <summary>
    /// Searches the home directory first, then the folder of the executing assembly, and returns
    /// null when the license file is in neither.
    /// </summary>
    private static string GetConfigurationPath() {
      String configurationPath = null;
      // The variable was just set to null, so this home-directory lookup always runs.
      if (configurationPath == null) {
        string home = Environment.GetEnvironmentVariable("HOME");
        // HOME is normally missing on Windows, so the home path is rebuilt from HOMEDRIVE and
        // HOMEPATH there.
        if (string.IsNullOrEmpty(home)) {
          home = Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");
        }
        string path = Path.Combine(home, ".cdata");
        if (File.Exists(Path.Combine(path, (LicenseManager.LicenseFileName)))) {
          configurationPath = Path.Combine(path, (LicenseManager.LicenseFileName));
        } else {
          configurationPath = null;
        }
      }
      if (configurationPath == null) {
        // CodeBase is a URI, so it is unescaped and turned into a local path before taking its
        // directory.
        string path = Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath));
        if (File.Exists(Path.Combine(path, (LicenseManager.LicenseFileName)))) {
          configurationPath = Path.Combine(path, (LicenseManager.LicenseFileName));
        } else {
          configurationPath = null;
        }
      }
      return configurationPath;
    }
    /// <summary>
    /// Returns 0 when the stored keys validate and then passes on the expiry result. 6 means no
    /// usable source or section, 7 a bad product tag, 8 missing or invalid RtPrefs, and 10 an
    /// unrecognised type code. rtPlatform and licenseBuffer are filled from the "@" entry.
    /// </summary>
    private static int ReadLicense(String key, byte[] serialstring, ref String rtPlatform, ref byte[] licenseBuffer) {
      byte[] license = null;
      // This dictionary is used for configuration file-based
      // licensing. When the configuration file is present, the 
      // keys/values are read from it rather than the registry.
      //
      CloneableDictionary licConfig = null;
      // Set up the sub-key tag for GetRtPrefs.
      //
      byte[] sk = new byte[20];
      // The default subkey is "*" followed by NUL, which later selects host-independent
      // validation.
      sk[0] = (byte)'*';
      sk[1] = (byte)'\0';
      int rc = 0;

      TextReader tr = null;

      String configurationPath = LicenseManager.GetConfigurationPath();
      // The configuration file will be in the same directory
      if (configurationPath != null) {
        tr = File.OpenText(configurationPath);
      }
      if (tr == null) {
        // When no license file is found on disk, the first manifest resource of the entry assembly
        // whose name ends with the file name, compared case-insensitively, is read into memory
        // instead.
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        if (entryAssembly != null) {
          string[] manifestResourceNames = entryAssembly.GetManifestResourceNames();
          if (manifestResourceNames != null && manifestResourceNames.Length > 0) {
            foreach (string name in manifestResourceNames) {
              if (name.ToLower().EndsWith((LicenseManager.LicenseFileName).ToLower())) {
                using (StreamReader rdr = new StreamReader(entryAssembly.GetManifestResourceStream(name))) {
                  tr = new StringReader(rdr.ReadToEnd().Trim());
                }
                break;
              }
            }
          }
        }
      }
      if (tr != null) {
        licConfig = new CloneableDictionary();
        try {
          // The key is wrapped as a registry-export section header, and lines must match it
          // exactly, including case and surrounding spaces.
          key = ("[HKEY_LOCAL_MACHINE\\" + key + "]");
          string ln;
          // Scan forward to the start of the key 
          while ((ln = tr.ReadLine()) != null) {
            if (ln.Equals(key)) {
              break;
            }
          }

          // Now read the key/value pairs until we hit
          // a blank line or the end of the file.
          //
          if (ln == null) {
            // The finally block below still closes the reader on this early return.
            return 6;
          }
          char[] quote = {'"'};
          while ((ln = tr.ReadLine()) != null) {
            if (ln.Length == 0) {
              break;
            }

            // Each line is split at its first '=', so a value may itself contain '='. A non-blank
            // line with no '=' makes Substring throw, and that exception leaves the method after
            // the reader is closed.
            int delimPos = ln.IndexOf("=");
            String strKey = ln.Substring(0, delimPos);
            String strVal = ln.Substring(delimPos + 1);
            // Surrounding double quotes are stripped from both sides, so the line "@"="ABC" stores
            // key @ with value ABC.
            licConfig.Add(strKey.Trim(quote), strVal.Trim(quote));
          }
        } finally {
          tr.Close();
        }

        if (!licConfig.ContainsKey("@")) {
          return 6; // no node base rt prefs
        }

        // The "@" entry is the node-level value; it becomes both the returned platform string and
        // a NUL-terminated byte buffer.
        rtPlatform = (String)licConfig["@"];
        licenseBuffer = LicenseValidator.GetUtf8Bytes((rtPlatform + "\0"));
      } else {
        try {
          // The registry is not available here, so the requested key
          // is treated as missing.
          return 6;
        } catch (System.Security.SecurityException e) {
          throw ErrorFactory2.Create("LicenseException", "Error reading registry: {0}", new object[] { e.Message });
        } catch (Exception) {
          return 6; // nothing to configure with
        }
      }
      // The buffer is normalized from offset 0 before its bytes are inspected; a zero first byte
      // afterwards means the tag did not decode.
      LicenseValidator.NormalizeBase32Buffer(licenseBuffer, 0);
      if (licenseBuffer[0] == 0) {
        return 7; // bad product tag
      }

      // Byte 5 holds the license type code. Types B and Z share the "*" entry, and every other
      // type is keyed by this host's identifier.
      if (!LicenseValidator.IsValidTypeCode(licenseBuffer[5])) {
        return 10;
      }
      if (LicenseValidator.IsTypeBOrZ(licenseBuffer[5])) {
        sk[0] = (byte)'*';
        sk[1] = (byte)'\0';
      } else {
        sk = LicenseValidator.GetUtf8Bytes(LicenseValidator.GetHostIdentifier());
      }
      try {
        // Only the first eight bytes of the subkey are used as the lookup name, and any '*' prefix
        // collapses to the single default entry.
        string sk2 = LicenseValidator.GetUtf8String(sk, 0, 8);
        if (sk2[0] == '*') {
          // In configuration file mode, there is always one
          // entry and it's the default ("*")
          sk2 = "*";
        }
        Object val = null;

        if (licConfig != null) {
          val = licConfig[sk2];
        } else {
          return 6;
        }

        if (val == null) return 8; // missing RtPrefs
        license = LicenseValidator.GetUtf8Bytes((string)val + "\0");
      } catch (Exception) {
        return 8; // missing RtPrefs
      }

      // A "*" subkey passes null so validation is not tied to a host; otherwise the host
      // identifier bytes take part in the check.
      if (sk[0] == '*') {
        rc = LicenseValidator.ValidateLicenseKey(licenseBuffer, null, license, serialstring);
      } else {
        rc = LicenseValidator.ValidateLicenseKey(licenseBuffer, sk, license, serialstring);
      }
      if (rc == 0) {
        rc = LicenseValidator.CheckProductCodeStrict(licenseBuffer, 'E');
      }
      if (rc != 0)
        return 8; // invalid RtPrefs
      // Reached only when key validation and the strict 'E' product check both passed; the expiry
      // check decides the final code.
      return LicenseValidator.CheckLicenseExpiry(licenseBuffer);
    }
    /// <summary>
    /// Reads the base license, then for type C or T licenses compares the two ASCII digits at bytes
    /// 6 and 7 with the requested epoch, so '1','9' gives 19. A mismatch retries under the subkey
    /// key\epoch.
    /// </summary>
    private static int ReadLicenseForEpoch(String key, byte[] domainBytes, int epoch, ref String rtPlatform, ref byte[] licenseBuffer) {
      int rc = LicenseManager.ReadLicense(key, domainBytes, ref rtPlatform, ref licenseBuffer);
      if (rc != 0)
        return rc;

      // Other license types carry no epoch, so the base result stands.
      if (licenseBuffer == null || !LicenseValidator.IsTypeCOrT(licenseBuffer[5]))
        return rc;

      if (epoch == (10 * (licenseBuffer[6] - '0') + (licenseBuffer[7] - '0'))) {
        return 0;
      }

      // rc is 0 here, so a missing epoch key (result 5) falls back to success with the base read's
      // outcome.
      int origRc = rc;

      key = (key + @"\" + epoch);
      rc = LicenseManager.ReadLicense(key, domainBytes, ref rtPlatform, ref licenseBuffer);
      if (rc != 0) {
        if (rc == 5) { // this epoch key doesn't exist. Return the default.
          return origRc;
        }
        return rc;
      }

      // If we failed to retrieve it, or if it's a bad product tag, fail
      if (!LicenseValidator.IsTypeCOrT(licenseBuffer[5])) {
        // The epoch-specific entry must still be a C or T license; otherwise 10 is returned.
        return 10;
      }

      if (epoch != (10 * (licenseBuffer[6] - '0') + (licenseBuffer[7] - '0'))) {
        // An epoch entry whose own digits disagree with the requested epoch is rejected with 11.
        return 11;
      }

      return 0;
    }
    /// <summary>
    /// These wrappers supply throwaway locals for the arguments they do not expose and pass true
    /// onward, ending in CheckBetaExpiry.
    /// </summary>
    internal static String GetExpiryStatus(int v, Type type, ref int licenseLen)
    {
      String licenseVids = null;
      return LicenseManager.GetExpiryStatusDetailed(v, type, ref licenseLen, ref licenseVids, true);
    }
    internal static String GetExpiryStatusDetailed(int v, Type type, ref int licenseLen, ref String licenseVids, bool shouldReturnLicenseKey)
    {
      int errorCode = -1;
      return LicenseManager.GetExpiryStatusCounted(v, type, ref licenseLen, ref licenseVids, true, ref errorCode);
    }
    internal static String GetExpiryStatusCounted(int v, Type type, ref int licenseLen, ref String licenseVids, bool shouldReturnLicenseKey, ref int errorCode)
    {
      bool isBeta = false;
      bool isTrial = false;
      return LicenseManager.CheckBetaExpiry(v, type, ref licenseLen, ref licenseVids, true, ref errorCode, ref isBeta, ref isTrial);
    }
    /// <summary>
    /// Sets isTrial before anything can throw, so callers that catch the exception still see it as
    /// true. It never assigns licenseLen, licenseVids or isBeta, so they keep the caller's values.
    /// </summary>
    internal static String CheckBetaExpiry(int v, Type type, ref int licenseLen, ref String licenseVids, bool shouldReturnLicenseKey, ref int errorCode, ref bool isBeta, ref bool isTrial) {
      isTrial = true;
      DateTime now = new DateTime(2019, 10, 7);
      // 864000000000 is the number of ticks in one day, so this is whole days until the fixed
      // date, truncated toward zero. For example, 3.5 days left gives 3, and under one day left
      // gives 0, which already counts as expired.
      errorCode = (int)((now.Ticks - DateTime.Now.Ticks) / 864000000000);
      if (errorCode <= 0) {
        throw ErrorFactory2.Create("LicenseException", "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.", new Object[] {"CData ADO.NET Provider for GMO MakeShop 2019J", "www.cdata.co.jp"});
      }
      return "";
    }

    /// <summary>
    /// Any expiry exception is swallowed so a description is always produced. Because
    /// CheckBetaExpiry sets isTrial first, the first branch decides the text from the remaining day
    /// count.
    /// </summary>
    internal static String GetLicenseDescription() {
      bool isBeta = false;
      bool isTrial = false;

      String licString = null;
      int licLen = -1;
      int errorCode = -1;
      try {
        LicenseManager.CheckBetaExpiry(0, null, ref licLen, ref  licString, false, ref errorCode, ref isBeta, ref isTrial);
      } catch (Exception) {
      }

      if (isTrial) {
        if (errorCode > 0) {
          return "Limited Beta Version - EXPIRING BETA [" + errorCode + " DAYS LEFT]";
        }
        return "Limited Beta Version - EXPIRED";
      }

      if (isBeta) {
        if (errorCode > 0) {
          return "Limited Trial Version - EXPIRING TRIAL [" + errorCode + " DAYS LEFT]";
        }
        return "Limited Trial Version - EXPIRED";
      }

      if (licLen == 0) {
        String licDesc = LicenseManager.GetEditionName(licString);
        if (licDesc != null) {
          return licDesc;
        }
        return "Unknown License";
      }

      return "No License";
    }
    /// <summary>
    /// Returns the cached serial when known; otherwise it asks the expiry chain, which can throw
    /// once expired. The static constructor catches that case.
    /// </summary>
    private static String GetSerialNumber() {
      String sn = LicenseManager.serialNumber;
      if (sn == null || sn.Length == 0) {
        String licString = null;
        int licLen = -1;
        int errCode = -1;
        LicenseManager.GetExpiryStatusCounted(0, null, ref licLen, ref licString, true, ref errCode);
        sn = licString;
      }

      return sn;
    }
    /// <summary>
    /// The table holds code and description pairs at even and odd indices. The five-character code
    /// starts at offset 5, or at offset 11 when characters 6 and 7 are 'S' or 'Z' followed by 'U'.
    /// </summary>
    internal static String GetEditionName(String licenseString) {
      int expLen = 5;
      int vidLen = 5;

      // Only a length above 10 is checked, so with the offset of 11 the string needs at least 16
      // characters or Substring throws.
      if (licenseString != null && licenseString.Length > expLen + vidLen) {
        String[] licenseVids = { "ANXRF", "ROYALTY-FREE LICENSE - SINGLE DEVELOPER WORKSTATION",
                            "AYSTD", "SINGLE DEVELOPER SUBSCRIPTION - INTERNAL DISTRIBUTION",
                            "APSTD", "SINGLE DEVELOPER - INTERNAL DISTRIBUTION",
                            "AYPRO", "SINGLE DEVELOPER SUBSCRIPTION - ROYALTY FREE",
                            "AYENT", "CLOUD SUBSCRIPTION - ENTERPRISE EDITION",
                            "SPENT", "SINGLE MACHINE - ENTERPRISE EDITION",
                            "SPPRO", "SINGLE MACHINE - PROFESSIONAL EDITION",
                            "SPSTD", "SINGLE MACHINE - STANDARD EDITION",
                            "SU001", "1 USER LICENSE",
                            "SU005", "5 USER LICENSE",
                            "SU010", "10 USER LICENSE",
                            "SU025", "25 USER LICENSE",
                            "SU050", "50 USER LICENSE",
                            "SU100", "100 USER LICENSE",
                            "SU999", "UNLIMITED USER LICENSE",
                            "SYSTR", "SINGLE MACHINE SUBSCRIPTION - STARTER EDITION",
                            "SYBAS", "SINGLE MACHINE SUBSCRIPTION - BASIC EDITION",
                            "SYENT", "SINGLE MACHINE SUBSCRIPTION - ENTERPRISE EDITION",
                            "SYFRE", "FREE SINGLE MACHINE LICENSE",
                            "SYPRO", "SINGLE MACHINE SUBSCRIPTION - PROFESSIONAL EDITION",
                            "SYSRV", "SINGLE SERVER SUBSCRIPTION",
                            "S1SRV", "SINGLE SERVER LICENSE",
                            "SYSTD", "SINGLE MACHINE SUBSCRIPTION - STANDARD EDITION",
                            "UESUB", "ENTERPRISE SUBSCRIPTION - SINGLE USER",
                            "UPSUB", "PROFESSIONAL SUBSCRIPTION - SINGLE USER",
                            "VNXRF", "ROYALTY-FREE LICENSE - PERPETUAL RUNTIME",
                            "DNXRF", "ROYALTY-FREE LICENSE - SINGLE DEVELOPER WORKSTATION",
                            "SYS01", "SINGLE MACHINE SUBSCRIPTION - STANDARD EDITION (10 CONNECTIONS)",
                            "SYS02", "SINGLE MACHINE SUBSCRIPTION - STANDARD EDITION (20 CONNECTIONS)",
                            "SYP02", "SINGLE MACHINE SUBSCRIPTION - PROFESSIONAL EDITION (20 CONNECTIONS)",
                            "SYP05", "SINGLE MACHINE SUBSCRIPTION - PROFESSIONAL EDITION (50 CONNECTIONS)",
                            "SYE05", "SINGLE MACHINE SUBSCRIPTION - ENTERPRISE EDITION (50 CONNECTIONS)",
                            "M1SRV", "CLOUD LICENSE",
                            "MYAPT", "FREE 1 PORT SUBSCRIPTION",
                            "MYENT", "CLOUD SUBSCRIPTION - ENTERPRISE EDITION",
                            "MYPRO", "CLOUD SUBSCRIPTION - PROFESSIONAL EDITION",
                            "MYPRT", "FREE 1 AS2 PORT SUBSCRIPTION",
                            "SC001", "1 CONNECTION LICENSE",
                            "SC002", "2 CONNECTION LICENSE",
                            "SC005", "5 CONNECTION LICENSE",
                            "SC010", "10 CONNECTION LICENSE",
                            "SC025", "25 CONNECTION LICENSE",
                            "SC050", "50 CONNECTION LICENSE",
                            "SC100", "100 CONNECTION LICENSE",
                            "SC999", "UNLIMITED CONNECTION LICENSE",
                            "SFREE", "FREE SINGLE MACHINE LICENSE",
                            "SH001", "1 HOST LICENSE",
                            "SH002", "2 HOST LICENSE",
                            "SH005", "5 HOST LICENSE",
                            "SH010", "10 HOST LICENSE",
                            "SH025", "25 HOST LICENSE",
                            "SH050", "50 HOST LICENSE",
                            "SH100", "100 HOST LICENSE",
                            "SH999", "UNLIMITED HOST LICENSE",
                            "SM005", "5 MACHINE LICENSE",
                            "SM010", "10 MACHINE LICENSE",
                            "SN001", "SINGLE SERVER LICENSE - 1 CONNECTION",
                            "SN005", "SINGLE SERVER LICENSE - 5 CONNECTIONS",
                            "SN025", "SINGLE SERVER LICENSE - 25 CONNECTIONS",
                            "SN050", "SINGLE SERVER LICENSE - 50 CONNECTIONS",
                            "SN100", "SINGLE SERVER LICENSE - 100 CONNECTIONS",
                            "SN999", "SINGLE SERVER LICENSE - UNLIMITED CONNECTIONS",
                            "SP001", "1 PORT LICENSE",
                            "SP002", "2 PORT LICENSE",
                            "SP005", "5 PORT LICENSE",
                            "SP010", "10 PORT LICENSE",
                            "SP025", "25 PORT LICENSE",
                            "SP050", "50 PORT LICENSE",
                            "SP100", "100 PORT LICENSE",
                            "SP999", "UNLIMITED PORT LICENSE",
                            "SY001", "1 CONNECTION SUBSCRIPTION",
                            "SY002", "2 CONNECTION SUBSCRIPTION",
                            "SY005", "5 CONNECTION SUBSCRIPTION",
                            "SY010", "10 CONNECTION SUBSCRIPTION",
                            "SY025", "25 CONNECTION SUBSCRIPTION",
                            "SY050", "50 CONNECTION SUBSCRIPTION",
                            "SY100", "100 CONNECTION SUBSCRIPTION",
                            "SY999", "UNLIMITED CONNECTION SUBSCRIPTION",
                            "A1110", "PREMIUM SUPPORT - SINGLE DEVELOPER",
                            "A1SUB", "SUBSCRIPTION LICENSE - SINGLE DEVELOPER",
                            "A1TPR", "SINGLE TRADING PARTNER ROYALTY-FREE LICENSE",
                            "AENTP", "ENTERPRISE LICENSE",
                            "AINDI", "INDIE LICENSE",
                            "ARFSG", "SINGLE GATEWAY - ROYALTY-FREE",
                            "ASITE", "SITE LICENSE",
                            "ASRRF", "ROYALTY-FREE LICENSE - SERVER DEPLOYMENT",
                            "AY001", "1 PORT CLOUD SUBSCRIPTION",
                            "AY002", "2 PORT CLOUD SUBSCRIPTION",
                            "AY005", "5 PORT CLOUD SUBSCRIPTION",
                            "AY010", "10 PORT CLOUD SUBSCRIPTION",
                            "AY025", "25 PORT CLOUD SUBSCRIPTION",
                            "AY050", "50 PORT CLOUD SUBSCRIPTION",
                            "AY100", "100 PORT CLOUD SUBSCRIPTION",
                            "AY999", "UNLIMITED PORT CLOUD SUBSCRIPTION",
                            "B1CPU", "SINGLE CPU SERVER LICENSE (*)",
                            "B2CPU", "TWO CPU SERVER LICENSE (*)",
                            "B4CPU", "FOUR CPU SERVER LICENSE (*)",
                            "B8CPU", "EIGHT CPU SERVER LICENSE (*)",
                            "BXCPU", "SINGLE SERVER LICENSE (UNLIMITED CPUs) (*)",
                            "C0000", "SINGLE COMPONENT LICENSE",
                            "P1CPU", "SINGLE CPU SERVER LICENSE",
                            "P1DEV", "SINGLE DEVELOPER LICENSE - NO DEPLOYMENT",
                            "P1MAC", "SINGLE WORKSTATION LICENSE",
                            "P1TPR", "SINGLE TRADING PARTNER LICENSE",
                            "P2CPU", "TWO CPU SERVER LICENSE",
                            "P2STD", "BIZTALK STANDARD LICENSE",
                            "P4CPU", "FOUR CPU SERVER LICENSE",
                            "P8CPU", "EIGHT CPU SERVER LICENSE",
                            "PSTRT", "STARTER PACK LICENSE",
                            "S1CPU", "SINGLE CPU LICENSE",
                            "S1DEV", "SINGLE DEVELOPER LICENSE - NO DEPLOYMENT",
                            "S1DSK", "SINGLE DEVELOPER NO DEPLOYMENT - DESKTOP LICENSE",
                            "S1MAC", "SINGLE MACHINE LICENSE",
                            "S1MER", "SINGLE MERCHANT LICENSE",
                            "S1PER", "PERSONAL LICENSE",
                            "S1SRG", "SINGLE GATEWAY - SINGLE SERVER",
                            "S1SUB", "SINGLE SERVER LICENSE - UNLIMITED CONNECTIONS",
                            "S2SRV", "2 SERVER LICENSE",
                            "SR001", "1 USER LICENSE WITH REMOTE ACCESS",
                            "SR005", "5 USER LICENSE WITH REMOTE ACCESS",
                            "SR010", "10 USER LICENSE WITH REMOTE ACCESS",
                            "SR025", "25 USER LICENSE WITH REMOTE ACCESS",
                            "SR050", "50 USER LICENSE WITH REMOTE ACCESS",
                            "SR100", "100 USER LICENSE WITH REMOTE ACCESS",
                            "SR999", "UNLIMITED USER LICENSE WITH REMOTE ACCESS",
                            "E1DEV", "SINGLE DEVELOPER LICENSE - NO DEPLOYMENT",
                            "E1SRV", "SINGLE SERVER LICENSE",
                            "T0000", "SINGLE ADAPTER LICENSE",
                            "Y0000", "ONE YEAR SUBSCRIPTION"
                          };

        if (licenseString.Length > 6) {
          if (licenseString[6] == 'S' || licenseString[6] == 'Z') {
            if (licenseString[7] == 'U') {
              expLen = 11;
            }
          }
        }


        // For example, characters 5 to 9 reading "SYSTD" select "SINGLE MACHINE SUBSCRIPTION -
        // STANDARD EDITION". The scan returns the first matching code compared through
        // StringUtil.EqualsIgnoreCase, and null when none matches.
        String licVids = licenseString.Substring(expLen, vidLen);
        for (int i = 0; i < licenseVids.Length; i += 2) {
          if (StringUtil.EqualsIgnoreCase(licenseVids[i], licVids)) {
            return licenseVids[i + 1];
          }
        }
      }
      return null;
    }
    /// <summary>
    /// Returns false for every key, so the constructor never disables the session through this
    /// check.
    /// </summary>
    private static bool IsBetaKey(String key) {
      return false; // No Beta Key
    }
  }
}

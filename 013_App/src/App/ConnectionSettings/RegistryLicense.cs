/*
 * Locates and verifies an installed license, reading a .lic file from the application's app_data
 * folders when one exists and the HKEY_LOCAL_MACHINE registry otherwise. ResolveLicenseMessage is
 * the main path: after a stack-walk exemption for callers in one namespace with a matching
 * strong-name key, it calls ReadLicenseForVersion. That method calls ReadLicense once or twice and
 * checks the two-digit product number in the decoded name. A nonzero status becomes a thrown
 * license exception; success yields a masked serial or a trial countdown. IsCallerTrusted runs a
 * similar stack check once and caches the outcome.
 */
using System;
using System.Diagnostics;
using System.Security.Permissions;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Collections;

namespace App.ConnectionSettings {

	/// <summary>
	/// Registry Licensing Support Class.
	/// </summary>
	
	internal sealed
	class RegistryLicense
		: LicenseCore
	{
		/// <summary>
		/// Fills the buffer through LicenseCore.B only when k is nonzero; both wrappers pass 1.
		/// </summary>
		private static void FillPublicKeyBlock(byte[] array, int k) {
			if (k != 0) {
				LicenseCore.B(array, 80, 65);
			}
		}

		private static void FillPublicKey(byte[] array) {
			FillPublicKeyBlock(array, 1);
		}

		private static void FillCheckKeyBlock(byte[] array, int k) {
			if (k != 0) {
				LicenseCore.B(array, 80, 65);
			}
		}

		/// <summary>
		/// Callers allocate 17 bytes for the check key, one more than the 16-byte public key
		/// buffer.
		/// </summary>
		private static void FillCheckKey(byte[] array) {
			FillCheckKeyBlock(array, 1);
		}

		private static Object syncRoot = new Object();
		/// <summary>
		/// 0 means not yet checked, 1 trusted, 2 checked and not trusted.
		/// </summary>
		private static int trustState = 0;

		
		public static bool IsCallerTrusted() {
			// Double-checked lock, so the stack walk runs at most once per process.
			if ( trustState == 0 ) {
				lock( syncRoot ) {
					if ( trustState == 0 ) {
						// Set to 2 before walking, so an exception during the walk leaves the
						// caller untrusted and the walk is not retried.
						trustState = 2;
						
						try {
							string DesignNamespace = string.Format("{0}{1}{1}{2}us.SyncO{3}s.", 'R', 'S', 'B', 'p');
							StackTrace st = new StackTrace(false);
							StackFrame[] fs = st.GetFrames();
							for (int i = 0; fs != null && i < fs.Length; i++) {
								System.Type dt = fs[i].GetMethod().DeclaringType;
								// Only the first frame whose declaring type has the prefix
								// decides; the break below stops there whether or not its key
								// matches.
								if ( !dt.FullName.StartsWith(DesignNamespace) ) {
									continue;
								}

								if ( KeyComparer.n( fs[i].GetMethod().DeclaringType.Assembly.GetName().GetPublicKey(), typeof(RegistryLicense).Assembly.GetName().GetPublicKey() ) ) {
									trustState = 1;
								}
								break;
							}
						}
						catch {
						}
					}
				}
				
			}

			return trustState == 1;
		}

		/// <summary>
		/// Tries app_data first, then www\app_data, under the base directory; going through Uri
		/// turns the base directory into a local file path.
		/// </summary>
		private static string FindLicenseFile() {
			string iniLoc = AppDomain.CurrentDomain.BaseDirectory;
			System.Uri uri = new System.Uri(iniLoc);

			string licFileName = "System.Data.CData.GMOMakeShop.lic";

			iniLoc = Path.Combine(uri.LocalPath, @"app_data\" + licFileName);
			if (File.Exists(iniLoc)) {
				return iniLoc;
			}

			iniLoc = Path.Combine(uri.LocalPath, @"www\app_data\" + licFileName);
			if (File.Exists(iniLoc)) {
				return iniLoc;
			}

			else {
				return null;
			}
		}
		   
		/// <summary>
		/// Returns LicenseCore.z's value on success, 6 when the section or default value is
		/// missing, 7 for an empty name, 10 when LicenseCore.I rejects byte 5, and 8 when the
		/// activation value is missing or fails verification.
		/// </summary>
		private static int ReadLicense(string subKey, byte[] pubKey,
						ref string regValue, ref byte[] name) {

			byte [] key2	   = null;
            Hashtable ht	   = null;
			// 20-byte node buffer preset to 42, the code of '*', followed by a zero terminator,
			// marking a wildcard entry.
			byte[] value	   = new byte[20];
			value[0]		   = (byte)42;
	    	value[1]		   = (byte)0;
			int rc			   = 0;
			
			string licFile = FindLicenseFile();
			if ( licFile != null ) {
				ht = new Hashtable();
				System.IO.StreamReader tr = File.OpenText(licFile);
				try {
					string line = null;
					subKey = "[HKEY_LOCAL_MACHINE\\" + subKey + "]";
					// Skips lines until the exact bracketed header; when no header is found, line
					// is null and the result is 6.
					while ( (line = tr.ReadLine()) != null ) {
						if ( line.Equals(subKey) ) {
							break;
						}
					}
					if ( line == null )
						return 6;
					
					char [] charsToTrim = {'\"'};
					while ( (line = tr.ReadLine()) != null ) {
						// section ends with empty line
						if ( line.Length == 0 ) {
							break;
						}

						// Each entry needs an '=' and a unique key: a line without '=' makes
						// Substring throw and a repeated key makes Hashtable.Add throw, and
						// neither is caught here beyond closing the reader.
						int indexOfEq = line.IndexOf("=");
						string regKey = line.Substring(0, indexOfEq);
						string regValue2 = line.Substring(indexOfEq + 1);
						ht.Add(regKey.Trim(charsToTrim), regValue2.Trim(charsToTrim));
					}
				}
				finally {
					tr.Close();
				}
				
				if ( ht.Contains("@") ) {
					regValue = (string) ht["@"];
					name = LicenseEncoder.m(regValue + "\0");
				}
				else {
					return 6;
				}

				// When an RTK entry verifies against the check key, success returns at once and
				// the node-bound check below is skipped.
				if ( ht.Contains("RTK") ) {
					byte [] ek = LicenseCore.m(ht["RTK"] + "\0");
					byte [] pk = new byte[17];
					FillCheckKey(pk);

					if ( LicenseCore.A(ek, pk, 1) == 0 ) {
						return LicenseCore.z(name);
					}
				}
			}

			else {
				try {
					// A missing subkey makes OpenSubKey return null, and the resulting exception
					// becomes 6 below; only a SecurityException is rethrown as a license error.
					object rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey).GetValue("");
					if ( rk == null ) {
						return 6;
					}
					regValue = (string)rk;
					name     = LicenseEncoder.m((string)rk + "\0");
				}
				catch (System.Security.SecurityException se) {
					throw LicenseExceptionFactory.r("LicenseException", 
												"Error reading registry: {0}",
												new object[] { se.Message });
				}

				catch(System.Exception) {
					return 6;
				}
			}

			// check if empty
			LicenseCore.m(name, 0);
			if ( name[0] == 0 )
				return 7;

			if ( !LicenseCore.I(name[5]) )
				return 10;

			// When LicenseCore.f accepts byte 5 the wildcard entry is used; otherwise the encoded
			// node id from LicenseCore.g is used, and its first 8 characters name the value to
			// look up.
			if ( LicenseCore.f(name[5]) ) {
				value[0] = (byte)42;
				value[1] = (byte)0;
			}
			else {
				value = LicenseEncoder.m(LicenseCore.g());
			}

			try {
				string regKey = LicenseCore.j(value, 0, 8);
				// Any lookup name that starts with '*' collapses to exactly "*".
				if ( regKey[0] == '*' ) {
					regKey = "*";
				}
				
				object key;
				if ( ht != null ) {
					key = ht[regKey];
				}
				else {
					key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey).GetValue(regKey);
				}

				if (key == null)
					return 8;
				
				key2 = LicenseEncoder.m((string) key + "\0");
			}
			catch(System.Exception) {
				return 8;
			}

			// A wildcard passes null instead of a node to LicenseCore.w; any nonzero result
			// becomes 8.
			if (value[0] == 42) {
				rc = LicenseCore.w(name, null, key2, pubKey);
			}
			else {
				rc = LicenseCore.w(name, value, key2, pubKey);
			}
			if (rc != 0) {
				return 8;
			}
			
			return LicenseCore.z(name);

		}

		/// <summary>
		/// Reads the base subkey and, when LicenseCore.r accepts byte 5, compares the product
		/// number with version; on a mismatch it retries under subKey\version.
		/// </summary>
		private static int ReadLicenseForVersion(
						 string subKey,
						 byte [] pubKey,
						 int version,
						 ref string serialNumber, 
						 ref byte[] name)
		{
			int result = ReadLicense(subKey, pubKey, ref serialNumber, ref name);
			if ( result != 0 ) {
				return result;
			}

			if (name == null ) {
				return result;
			}

			// check license assembly compatibility
			if ( !LicenseCore.r(name[5]) ) {
				return result;
			}
			    
			// Bytes 6 and 7 are two ASCII digits, so '1' and '9' give (49-48)*10+(57-48) = 19.
			int nLicProduct = (((name[6] - 48) * 10) + (name[7]-48));
			if ( nLicProduct == version ) {
				return 0;
			}

			// result is 0 here, so a 5 from the retry falls back to success with the first
			// license.
			int rc = result;
			subKey = subKey + @"\" + version;;
			result = ReadLicense(subKey, pubKey, ref serialNumber, ref name);
			if ( result != 0 ) {
				if (result == 5) {
					return rc;
				}
				return result;
			}

			// check license assembly compatibility
			if ( !LicenseCore.r(name[5]) ) {
				// The versioned license must itself pass the byte 5 check, giving 10 otherwise,
				// and carry the requested number, giving 11 otherwise.
				return 10;
			}
			    
			// check license assembly compatibility
			nLicProduct = (((name[6] - 48) * 10) + (name[7]-48));
			if ( nLicProduct != version ) {
				return 11;
			}

			return 0;
		}

		internal static string GetLicenseMessage(int len, Type type, ref int status) {
			// One-element arrays act as out-parameters for ResolveLicenseMessage; the version slot
			// is discarded.
			string[] licInfo = new string[] { null };
			string license = GetLicenseMessageFromBuffer(len, type, ref status, licInfo);
			return license;
		}
		
		internal static string GetLicenseMessageFromBuffer(int len, Type type, ref int status, string[] licInfo) {
			string license = ResolveLicenseMessage(len, type, ref status, licInfo, new int[] { 0 } );
			return license;
		}

		internal static string ResolveLicenseMessage(int len, Type type, ref int status, 
																		   string[] serialNumber, int[] version)
		{
			string result = "";

			byte[] pubKey = new byte[16];
		    FillPublicKey(pubKey);

			// initialize version to "uninit"
			version[0] = -1;

			// check if being designed
			byte[] key = null;

			// Unlike IsCallerTrusted, this walk keeps scanning past prefix frames that fail the
			// test; it exempts only an assembly with a matching public key and a major version
			// above 18, returning an empty serial without reading any license.
			try { 
				string DesignNamespace = string.Format("{0}{1}{1}{2}us.SyncO{3}s.", 'R', 'S', 'B', 'p');
				StackTrace st = new StackTrace(false);
				StackFrame[] fs = st.GetFrames();
				for (int i=0; fs != null && i<fs.Length; i++) {
					System.Type dt = fs[i].GetMethod().DeclaringType;
					if ( !dt.FullName.StartsWith(DesignNamespace) ) {
						continue;
					}
		
					if ( KeyComparer.n( fs[i].GetMethod().DeclaringType.Assembly.GetName().GetPublicKey(), typeof(RegistryLicense).Assembly.GetName().GetPublicKey() ) &&
						 fs[i].GetMethod().DeclaringType.Assembly.GetName().Version.Major > 18 )
					{
						serialNumber[0] = "";
						return serialNumber[0];
					}
				}
			}
			catch {
			}

			// len is passed as the required product number.
			status = ReadLicenseForVersion(
			                 @"SOFTWARE\CData\RT\SMPEA", 
							 pubKey, len, ref serialNumber[0], ref key);
		
			if ( status != 0 ) {
				// The status becomes a letter counted from 'A', so 8 gives 'I'; that letter and
				// the node id fill placeholders {3} and {4}.
				char rmk = (char)(65+status);
				string pklsc = LicenseCore.g();
				string prt = "CData Data Sync for GMOMakeShop";

				switch ( status ) {
					case 8:
						result = "This system contains a license for {0} that has been installed but not activated.  You must run setup in order to activate the license on this system [code: {3} nodeid: {4}].";
						break;
					case 9:
						result = "This system contains a trial license for {0} that has expired.  Please visit {1} or email {2} for information on purchasing a license or extending your trial [code: {3} nodeid: {4}].";
						break;
					default:
						result = "Could not find a valid license for using {0} on this system.  To obtain a trial license, please visit {1} or email {2} [code: {3} nodeid: {4}].";
						break;
				}
									
				throw LicenseExceptionFactory.r("LicenseException:" + rmk,
								   result, new object[] { prt,
								   "the About page to install a new trial license", 
								   "support@vendor.example", 
								   rmk, pklsc });
			}

			// success case
			if ( (status == 0 || status == 8 || status == 9) ) {
				// Strips dashes, ensures an X prefix, regroups in blocks of five and stops at 19
				// characters before the mask is appended, so XABCDEFGHI becomes
				// XABCD-EFGHI*-*****.
				serialNumber[0] = serialNumber[0].Replace("-", "");
				if ( !serialNumber[0].StartsWith("X") ) {
					serialNumber[0] = "X" + serialNumber[0];
				}
				int ncount = 0;
				string strNewSerial = "";
				for ( int i = 0; i < serialNumber[0].Length; i++ )	{
					char c = serialNumber[0][i];
					if (ncount > 0 && (ncount % 5 == 0)) {
						strNewSerial += "-";
					}
					strNewSerial += c;
					ncount++;
					if (ncount >= 19) {
						break;
					}
				}
				
				serialNumber[0] = strNewSerial + "*-*****";
			}
			

			// version[0] receives LicenseCore.Cm's value for the decoded name; when LicenseCore.B
			// accepts byte 5 that value is shown as days left, and otherwise the masked serial is
			// the result.
			version[0] = LicenseCore.Cm(key);

			if ( LicenseCore.B(key[5]) ) {
				result = "EXPIRING TRIAL [" + version[0] + " DAYS LEFT]";
			}
			else {
				result = serialNumber[0];
			}
			return result;
		}
	}

}

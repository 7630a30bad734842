/*
 * Reports the component's license state and enforces a beta cutoff. The static constructor runs
 * once: it gathers a node id from LicenseCore.g and a serial through GetSerialNumber, substitutes
 * placeholder text when either throws, and builds the shared LicenseState that GetLicenseState
 * returns. GetValue, GetValueInternal and GetValueCore each add default arguments and forward down
 * to CheckBetaExpiry, which throws once the cutoff has passed. GetLicenseDescription and
 * FindLicenseName turn the same check and a serial into display text. A separate public Nuget
 * class only shows a message box, without throwing, after its own cutoff.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App.ConnectionSettings {
	   /// <summary>
	   /// Holds only static state; the instance constructor does nothing, and all work happens in
	   /// the type initializer and the static methods.
	   /// </summary>
	   internal sealed
	class LicenseManager
	   : LicenseCore
	{
		/// <summary>
		/// Set to the empty string in the static constructor; GetSerialNumber treats null or empty
		/// as not cached and then runs the value chain.
		/// </summary>
		private static string cachedKey;

		/// <summary>
		/// Created once by the static constructor and shared by every caller of GetLicenseState.
		/// </summary>
		private static LicenseState state;
		public LicenseManager() {
		}

		static LicenseManager() {
			LicenseManager.cachedKey = "";
			string nodeId;
			// Each lookup is guarded on its own, so a failure in one still leaves a usable
			// placeholder for the LicenseState constructor.
			try {
				nodeId = LicenseCore.g();
			}
			catch (System.Exception) {
				nodeId = "UnknownNodeId";
			}
			string serialNumber;
			try {
				// GetSerialNumber runs the beta check, so once the cutoff has passed this throws
				// and the placeholder serial is used instead of failing type initialization.
				serialNumber = GetSerialNumber();
			}
			catch (System.Exception) {
				serialNumber = "UnknownSerialNumber";
			}

			LicenseManager.state = new LicenseState(nodeId, serialNumber, "SMREA");

			// IsValidKey returns false for every input as written, so H(false) is not reached.
			bool k = IsValidKey(serialNumber);
			if (k) {
				LicenseManager.state.H(false);
			}
		}

		
		internal static LicenseState GetLicenseState() {
			return LicenseManager.state;
		}

		
		/// <summary>
		/// Entry point of the forwarding chain; the serial produced further down is discarded, and
		/// only the returned string and status reach the caller.
		/// </summary>
		internal static string
		GetValue(int	len,
		  Type	type,
		  ref int	status)
		{
			string serial = null;
			return 
				GetValueInternal(len, type, ref status, ref serial, true);
		}

		
		internal static string
		GetValueInternal(int	len,
					     Type	type,
					     ref int		status,
					     ref string	serial,
						 bool	bFullLicense) {
			int days = -1;
			// bFullLicense is not forwarded: true is passed whatever the caller gives, and the
			// days count is local and dropped.
			return GetValueCore(len, type, ref status, 
								ref serial, 
								true,
								ref days);
		}

		
		internal static string
		GetValueCore(int	len,
				     Type	type,
				     ref int		status,
				     ref string	serial,
				     bool	bFullLicense,
				     ref int	days) {
			bool	bTrial = false;
			bool	bBeta = false;
			// The trial and beta flags are locals here, so callers of GetValueCore never see them;
			// only GetLicenseDescription reads them by calling CheckBetaExpiry directly.
			return CheckBetaExpiry(	len,
									type,
									ref status,
									ref serial,
									true,
									ref days,
									ref bTrial,
									ref bBeta);
		}

		
		internal static string
		CheckBetaExpiry(
						 int len,
						 Type type,
						 ref int status,
						 ref string serial,
						 bool bFullLicense,
						 ref int days,
						 ref bool bTrial,
						 ref bool bBeta) {

			// Set before the date test, so callers see bBeta true even when this method throws;
			// GetLicenseDescription relies on that.
			bBeta = true;
			DateTime Ft = new DateTime(2019, 10, 7);
			// Whole days until the cutoff, using integer division that truncates toward zero: 3.5
			// days left gives 3, while 0.5 days left gives 0, which already counts as expired.
			days = (int)((Ft.Ticks - DateTime.Now.Ticks) / TimeSpan.TicksPerDay);
			if ( days <= 0 ) {
				// Throws rather than returning a status; status and serial are left untouched on
				// both paths.
				throw LicenseExceptionFactory.r("LicenseException", 
						   "The beta version of {0} used by this application has expired.\nPlease visit {1} for an updated version.",
						   new object[] {
					       "CData ADO.NET Provider for GMO MakeShop 2019J", 
								"www.vendor.example" });
			}

			return "";
		}

		internal static string GetLicenseDescription() {
			string serial = null;
			bool	bTrial		= false;
			bool	bBeta		= false;
			int nLenDisclude	= -1;
			int daysLeft		= -1;

			// Exceptions are swallowed because the flags and the day count are set before the
			// expiry throw, so they still describe an expired beta.
			try {
				CheckBetaExpiry(0, null, ref nLenDisclude, ref serial, 
						  false, ref daysLeft, ref bTrial, ref bBeta);

			}
			catch(System.Exception) {
			}

			string ret;
			// CheckBetaExpiry sets bBeta unconditionally, so this branch is taken; a daysLeft of 0
			// or less selects the EXPIRED text.
			if ( bBeta == true ) {
				if ( daysLeft > 0 ) 
					ret = "Limited Beta Version - EXPIRING BETA [" + daysLeft + " DAYS LEFT]";
				else {
					ret = "Limited Beta Version - EXPIRED";
				}
			}
			
			else if ( bTrial ) {
				if ( daysLeft > 0 ) 
					ret = "Limited Trial Version - EXPIRING TRIAL [" + daysLeft + " DAYS LEFT]";
				else {
					ret = "Limited Trial Version - EXPIRED";
				}
			}

			else if ( nLenDisclude == 0 ) {
				string s = FindLicenseName(serial);
				if ( s != null ) {
					ret = s;
				}
				else {
					ret = "Unknown License";
				}
			}

			else {
				// nLenDisclude keeps its -1 start value unless the check changes the status, which
				// leads here.
				ret = "No License";
			}

			return ret;
		}

		/// <summary>
		/// Maps a serial to a display name through a five-character id, or returns null when the
		/// serial is null, has 10 characters or fewer, or carries an unknown id.
		/// </summary>
		internal static string FindLicenseName(string serial) {
			int len				= 5;
			int incDiscludeLen	= 5;

			if ( serial == null || 
				 serial.Length <= len + incDiscludeLen ) 
				return null;

			// Flat list of pairs: each even index holds an id and the next odd index holds its
			// name; the search steps by two, so the array must keep an even length.
			string [] licenses = new string [] {
			"ANXRF", "ROYALTY-FREE LICENSE - SINGLE DEVELOPER WORKSTATION",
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
			"Y0000", "ONE YEAR SUBSCRIPTION",
			};

			string licName = null;

			// When characters 6 and 7 are 'S' or 'Z' followed by 'U', the id is read from index
			// 11, which needs at least 16 characters or Substring throws; otherwise it is
			// characters 5 to 9, so the 11-character serial ABCDEFGHIJK yields FGHIJ.
			string sLicId = (serial.Length > 6 &&
				      (serial[6] == 'S' || serial[6] == 'Z') &&
				      serial[7] == 'U') ? serial.Substring(len + 6, incDiscludeLen) : serial.Substring(len, incDiscludeLen);

			// The first pair whose id StringHelper.tH accepts wins, so an id listed twice resolves
			// to its earlier name.
			for ( int i = 0; i < licenses.Length; ) {
				if ( StringHelper.tH(licenses[i], sLicId) ) {
					licName = licenses[i+1];
					break;
				}

				i += 2;
			}

			return licName;
		}

		/// <summary>
		/// Returns cachedKey when it holds text; otherwise runs GetValueCore and returns whatever
		/// serial it leaves behind, letting a beta-expiry exception reach the caller.
		/// </summary>
		private static string GetSerialNumber() {
			string key = LicenseManager.cachedKey;
			if (key == null || key.Length == 0) {
				string serial;
				int len;
				int days;

				serial = null;
				len = -1;
				days = -1;
				
				GetValueCore( 0, null, ref len, ref serial, true, ref days );

				key = serial;
			}

			return key;
		}
		
		private static bool IsValidKey(string key) {
			bool valid = false;

			return valid;
		}
	}
}

namespace System.Data.CData.DrabeDex {

	[ComVisibleAttribute(false)]
	[EditorBrowsableAttribute(EditorBrowsableState.Never)]
	[BrowsableAttribute(false)]	
	public class Nuget
	{

/// <summary>
/// Compares the local clock against its own fixed cutoff, separate from the one in CheckBetaExpiry;
/// after that cutoff it only shows a message box, never throws or returns a result, and never reads
/// plat.
/// </summary>
public static void CheckNugetLicense(string plat)
{
	string dateMsg = "CData ADO.NET Provider for GMO MakeShop 2019J";
	DateTime dtNow = DateTime.Now;
	if (dtNow.CompareTo( new DateTime(2019, 7, 9) ) > 0)
	{ 
		MessageBox.Show("The beta version of GMO MakeShop Data Provider 2019J used by this application has expired.\nPlease visit www.vendor.example for an updated version.\nThis version of the component will no longer function.", dateMsg);
	}
}


	}
	
	
}

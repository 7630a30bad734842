using System.ComponentModel;
using System.Windows.Forms;

namespace App.ConnectionSettings {
    /// <summary>
    /// License object that holds the serial key as raw bytes.
    /// </summary>
    internal sealed class KeyedLicense :
            System.ComponentModel.License {
		/// <summary>
		///	This property returns the string form of the serial key.
		/// </summary>
		public override string LicenseKey {
			get { 
			  // After Dispose the key bytes are null, so this returns an empty string rather than
			  // throwing.
			  if ( KeyBytes == null ) {
				  return "";
			  }
			  return LicenseCore.j(KeyBytes, 0, KeyBytes.Length);
			}
		}
		

		/// <summary>
		/// This method will free any storage used by an instance of this license.
		/// </summary>
		public override void Dispose() {
			KeyBytes = null; 
		}


		/// <summary>
		/// Creates a new instance of this License class.
		/// </summary>
		/// <param name="k">key is the serial number</param>
		public KeyedLicense(byte[] k){
			KeyBytes = k; 
		}

		public byte[] KeyBytes;
	}
}

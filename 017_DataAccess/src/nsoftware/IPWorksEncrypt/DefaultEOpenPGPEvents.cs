/*
 * Supplies empty virtual handlers for every OpenPGP event in IEOpenPGPEvents, so a subclass
 * overrides only the ones it uses.
 */
using System;

namespace nsoftware.IPWorksEncrypt
{
	public abstract class DefaultEOpenPGPEvents : IEOpenPGPEvents
	{

		public virtual void FireError(int errorCode, String description)
		{
		}
	
		public virtual void FireKeyPassphrase(String userId, String keyId, String[] passphrase)
		{
		}
	
		/// <summary>
		/// An override can set an element of isEOF, and the caller sees it through the shared
		/// array.
		/// </summary>
		public virtual void FireProgress(long bytesProcessed, int percentProcessed, int operation, bool[] isEOF)
		{
		}
	
		public virtual void FireRecipientInfo(String keyId, String publicKeyAlgorithm)
		{
		}
	
		public virtual void FireSignatureInfo(String keyId, String signingAlgorithm, String publicKeyAlgorithm)
		{
		}
	
		public virtual void FireStatus(String message)
		{
		}
	
		public virtual void FireVerificationStatus(String keyId, int status)
		{
		}
	

		/// <summary>
		/// Reads a null-terminated ANSI string from unmanaged memory, returning null for a zero
		/// pointer.
		/// </summary>
		internal static string PtrToAnsiString(System.IntPtr pointer, int key1, char key2)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pointer);
		}
	}

}

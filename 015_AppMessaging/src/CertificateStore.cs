using System;

namespace App.Messaging
{
	/// <summary>
	/// A store of certificates and keys as CertificateHolder and CertificateProvider use it: loaded
	/// from a file or blob, searched by subject, issuer and serial, or certificate bytes; keys
	/// exported as PEM or key objects. OnLoaded is called when the holder is done with it.
	/// </summary>
	internal interface CertificateStore
	{
		void Load(int format, byte[] data, string passphrase);

		void OnLoaded();

		DocumentInfo GetCertificateInfo(string issuerName, string serialNumber);

		DocumentInfo GetCertificateInfo(string subject, byte[] encoded);

		void ThrowNotImplemented(string subject);

		CloneableDictionary GetAttributes();

		CertificateHolder[] GetCertificateChain(string alias);

		string GetPassphraseHint(string subject);

		bool HasPrivateKey(string subject);

		string GetPrivateKeyPem(string subject, string password);

		string GetPublicKeyPem(string subject, byte[] encoded);

		int GetKeyType();

		IPrivateKey GetPrivateKeyParameters(string subject, string password);

		CertificateObject GetPublicKeyParameters(string subject, byte[] encoded);

		IntPtr GetHandle();

		void ExportCertificates(CertificateProvider provider);

		void SaveToStore(string subject, int storeType, int keyType, int keyLength, CertificateHolder certificate, DocumentInfo info, ObjectList extensions, string password, int validityDays, string algorithm, string target);

		void ImportCertificate(string subject, int storeType, int keyType, int keyLength, CertificateHolder certificate, DocumentInfo info, ObjectList extensions, string password, int validityDays, string algorithm);

		void SaveKeyFile(string path, string password, string format, int flags);

		void SaveKeyData(byte[] data, string password, string format, int flags);

		string ExportPkcs12(byte[] data, long serialNumber, int validityDays, int flags, string password);

		byte[] ReadStoreBytes(string path);
	}
}

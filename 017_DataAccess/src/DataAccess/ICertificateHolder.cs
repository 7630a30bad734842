/*
 * Holds certificate settings as get and set pairs for name, port, flags and limit, plus the
 * certificate object, a client-authentication switch and three boolean status checks.
 */
namespace DataAccess {
  internal interface ICertificateHolder {
     void SetCertName(string name);
     string GetCertName();
     void SetCertPort(int port);
     int GetCertPort();
     void SetCertFlags(int flags);
     int GetCertFlags();
     void SetCertLimit(int limit);
     int GetCertLimit();
     /// <summary>
     /// There is no matching getter, so this setting can be written through this interface but not
     /// read back.
     /// </summary>
     void SetSSLAuthenticateClients(bool authenticate);
     bool IsCertValid();
     bool HasCertChain();
     bool IsCertTrusted();
     void SetSSLCert(Certificate certificate);
     Certificate GetSSLCert();
  }
}

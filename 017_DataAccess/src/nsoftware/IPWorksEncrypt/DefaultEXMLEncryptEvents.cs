/*
 * Implements each IEXMLEncryptEvents handler as an empty virtual method, so a subclass overrides
 * only the events it needs and ignores the rest.
 */
using System;
using nsoftware.IPWorksEncrypt;

namespace nsoftware.IPWorksEncrypt {
    public abstract class DefaultEXMLEncryptEvents : IEXMLEncryptEvents
    {
        public virtual void FireEncryptedDataInfo(String encryptedDataId, int scope, String MIMEType) {}
        public virtual void FireError(int errorCode, String description) {}
        /// <summary>
        /// The default body leaves the isEOF array unchanged.
        /// </summary>
        public virtual void FireProgress(long bytesProcessed, int percentProcessed, int operation, bool[] isEOF) {}
        public virtual void FireStatus(String message) {}
    }
}

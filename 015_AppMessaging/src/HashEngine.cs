using System;
namespace App.Messaging {
    /// <summary>
    /// Static helpers hash a whole array or stream; an instance hashes data fed in pieces through
    /// Update and then Finish.
    /// </summary>
    internal sealed class HashEngine {
		internal HashAlgorithmBase Engine;
        /// <summary>
        /// Any failure gives an empty array instead of an exception, so callers must check the
        /// length.
        /// </summary>
        public static byte[] ComputeSha1(byte[] data){
			// errors are swallowed and an empty array is returned instead
			byte[] result = new byte[0];
			try {
				result = ComputeHash("sha1",data);
			}
			catch (System.Exception){
			}
			return result;
		}
        /// <summary>
        /// A null or empty name returns null rather than throwing. The name is upper-cased first,
        /// so "md5" is also blocked in FIPS mode.
        /// </summary>
        public static byte[] ComputeHash(string algorithm, byte[] data){
			if ((algorithm == null) || (algorithm.Length <= 0)) {
				return null;
			}
			algorithm = algorithm.ToUpper();

			// do not allow weak MD algorithms if the module is in FIPS 
			// compliant mode
			if ((AuthenticatorSettings.FipsMode) && (algorithm.StartsWith("MD"))){
                throw new CryptoException(("Hash algorithm \"" + algorithm + "\" is not supported in FIPS compliance mode."));
			}
			// this will throw an exception if the hashname isn't supported
            return CryptographyHelper.ComputeHashOfBytes(algorithm, data);
        }
        /// <summary>
        /// Same checks as ComputeHash; I/O errors from reading the stream come back as
        /// CodedException.
        /// </summary>
        public static byte[] ComputeHashFromStream(string algorithm, ByteStream stream){
			// hash a stream - what you'll use if you're trying to hash the content of a file, for instance.
			if ((algorithm == null) || (algorithm.Length <= 0)) {
				return null;
			}
			algorithm = algorithm.ToUpper();

			// do not allow weak MD algorithms if the module is in FIPS compliant mode
			if ((AuthenticatorSettings.FipsMode) && (algorithm.StartsWith("MD"))){
                throw new CryptoException(("Hash algorithm \"" + algorithm + "\" is not supported in FIPS compliance mode."));
			}
			
			try {
				return CryptographyHelper.CreateHashAlgorithm(algorithm).ComputeHashStream((System.IO.Stream)stream);
			}
			catch (System.IO.IOException ex){
				throw new CodedException(ex);
			}
		}
		
		// constructor that sets the hash algorithm to use
        public HashEngine(string algorithm){
			// do not allow weak MD algorithms if the module is in FIPS compliant mode
			if ((AuthenticatorSettings.FipsMode) && (algorithm != null) && (algorithm.ToUpper().StartsWith("MD"))){
                throw new CryptoException(("Hash algorithm \"" + algorithm.ToUpper() + "\" is not supported in FIPS compliance mode."));
			}
            this.Engine = CryptographyHelper.CreateHashAlgorithm(algorithm);
			this.Reset();
        }
		// initializes the algorithm
        public void Reset(){
            try {
                this.Engine.Initialize();
            }
            catch (CryptoException ex) {
                throw new CodedException(ex);
            }
        }
        public void Update(byte[] data){
            try{
                // The transform output goes back into the input array at offset 0, so the caller's
                // buffer may be overwritten.
                this.Engine.Transform(data,0,data.Length,data,0);
            }
            catch (CryptoException ex){
                throw new CodedException(ex);
            }
        }
        public void Update(byte[] data, int offset, int count){
            try {
                this.Engine.Transform(data,offset,count,data,offset);
            }
            catch (CryptoException ex){
                throw new CodedException(ex);
            }
        }
        /// <summary>
        /// Ends the hash with an empty final block and returns the digest; call Reset before
        /// reusing the engine.
        /// </summary>
        public byte[] Finish(){
            try {
                byte[] empty = new byte[0];
                this.Engine.Process(empty,0,0);
                return this.Engine.HashValue;
            }
            catch (CryptoException ex){
                throw new CodedException(ex);
            }
        }
	}
}

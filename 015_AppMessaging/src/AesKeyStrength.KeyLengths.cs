/*
 * Maps an AES strength code to key and salt sizes in bytes: 1, 2 and 3 give keys of 16, 24 and 32
 * and salts of 8, 12 and 16; any other code throws IOException.
 */
using System.IO;
using System.Resources;

namespace App.Messaging
{
	sealed internal class AesKeyStrength
	{
		private int keyLength, saltLength;
		
		public int GetKeyLength()
		{
			return keyLength;
		}
		
		public int GetSaltLength()
		{
			return this.saltLength;
		}
		
		public AesKeyStrength(int
			//  AES encryption strength:
			// 1: 128 bits
			// 2: 192 bits
			// 3: 256 bits
		strength)
		{
			if(strength==3) {
				keyLength = 32;
			}
			else if(strength==2) {
				keyLength = 24;
			}
			else if(strength==1) {
				keyLength = 16;
			}
			else {
				throw new IOException("Unknown level of AES encryption strength.");
			}
			saltLength = keyLength/2;
		}
		
	} /*AesKeyStrength*/
}

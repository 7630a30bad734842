using System.Data;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Resources;
namespace App.Messaging {
	//Wrapper around the platform's default cryptographic random number generator.
	internal sealed class SecureRandomSource2 : RandomNumberGenerator {
		//Pass through random number generator to work with.
		private RandomNumberGenerator inner;
		//Fills the array using the wrapped generator.
		public override void GetBytes(byte[] data) {
			// The platform generator is created on the first call rather than in the constructor.
			if (inner == null) {
				//Use the default random number generator implementation on the machine.
				inner = RandomNumberGenerator.Create();
			}
			// Only this overload is overridden. Any other member of RandomNumberGenerator does not
			// go through inner unless the base class routes it here.
			inner.GetBytes(data);
		}
	}
}

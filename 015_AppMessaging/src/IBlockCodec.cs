using System;

namespace App.Messaging
{
	/// <summary>
	/// A cipher transform in the manner of ICryptoTransform: Transform works whole blocks into a
	/// caller's array, ProcessBlock works the final part (with padding) into a new array.
	/// InputBlockSize and OutputBlockSize are the input and output block sizes in bytes.
	/// </summary>
	internal interface IBlockCodec : IDisposable
	{
		int InputBlockSize { get; }

		int OutputBlockSize { get; }

		int Transform(byte[] data, int offset, int length, byte[] output, int outputOffset);

		byte[] ProcessBlock(byte[] data, int offset, int length);
	}
}

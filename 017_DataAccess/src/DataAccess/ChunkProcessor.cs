/*
 * Abstract handler that is given a byte array and two integers to process.
 */
namespace DataAccess
{
	internal abstract class ChunkProcessor
	{
		public abstract void Process(byte[] b, int i, int i2);
	}
}

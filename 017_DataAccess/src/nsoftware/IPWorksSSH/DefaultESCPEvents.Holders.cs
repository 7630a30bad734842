namespace nsoftware.IPWorksSSH
{
	public abstract partial class DefaultESCPEvents
	{
		/// <summary>
		/// BufferedReadStream4's one-byte read buffer and whether its byte is valid.
		/// </summary>
		internal struct PayloadBlock
		{
			internal byte[] Bytes;
			internal bool IsValid;
		}
	}
}

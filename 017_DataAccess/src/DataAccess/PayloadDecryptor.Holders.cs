namespace DataAccess
{
	/// <summary>
	/// The context TunnelSession keeps its owner in when the owner is a SessionOwner.
	/// </summary>
	internal static partial class PayloadDecryptor
	{
		internal sealed class DecryptContext
		{
			internal SessionOwner Holder;
		}
	}
}

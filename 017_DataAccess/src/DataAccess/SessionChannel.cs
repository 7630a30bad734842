/*
 * Manages a caller-owned pair of ConnectionState3 handles, session and channel, passed by
 * reference. EnsureHandles replaces the pair with fresh instances and ReleaseHandles clears it,
 * both handing any existing channel to ႠႰ before the session goes to ႠႣ. ProcessBytes creates the
 * pair when either handle is missing, then routes the work by whether the data is empty.
 */
using System.ComponentModel;
using System.Security.Cryptography;
namespace DataAccess
{
	/// <exclude />
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal partial class SessionChannel : HandleBase
	{
		internal ConnectionState3 Handle;

		internal string Host;

		internal string UserName;

		internal string Password;

		/// <summary>
		/// Any existing handles are released before being replaced, so both refs end up pointing at
		/// new instances.
		/// </summary>
		internal static void EnsureHandles(ref ConnectionState3 session, ref ConnectionState3 channel)
		{
			if (channel != null)
			{
				HandleBase.ႠႰ(channel);
			}
			channel = new ConnectionState3();
			if (session != null)
			{
				HandleBase.ႠႣ(session);
			}
			session = new ConnectionState3();
		}

		internal static void ReleaseHandles(ref ConnectionState3 session, ref ConnectionState3 channel)
		{
			if (channel != null)
			{
				HandleBase.ႠႰ(channel);
				channel = null;
			}
			// After this method both refs are null, so the next ProcessBytes call builds a new
			// pair.
			if (session != null)
			{
				HandleBase.ႠႣ(session);
				session = null;
			}
		}

		internal static unsafe string ReadString(ConnectionState3 state)
		{
			if (state == null)
			{
				return string.Empty;
			}
			PointerWrapper wrapper = default(PointerWrapper);
			// A return of 0 means success and leaves wrapper.Handle filled; any other result gives
			// an empty string.
			if (HandleBase.ႥႣ(state, 1u, (void*)(&wrapper)) == 0)
			{
				return nsoftware.IPWorksEncrypt.DefaultEOpenPGPEvents.PtrToAnsiString(wrapper.Handle, 206, '¹');
			}
			return string.Empty;
		}

		internal static unsafe string ReadText(ConnectionState3 state)
		{
			if (state == null)
			{
				return string.Empty;
			}
			PointerWrapper wrapper = default(PointerWrapper);
			// Follows the same pattern as ReadString, but calls ႥႳ and passes different conversion
			// arguments.
			if (HandleBase.ႥႳ(state, 1u, (void*)(&wrapper)) == 0)
			{
				return nsoftware.IPWorksEncrypt.DefaultEOpenPGPEvents.PtrToAnsiString(wrapper.Handle, 151, 'à');
			}
			return string.Empty;
		}

		internal static byte[] ProcessBytes(string target, string name, string user, string password, string options, byte[] data, bool reuse, ref ConnectionState3 session, ref ConnectionState3 channel, ref ConnectionState3 extra, bool flag, int size)
		{
			if (session == null || channel == null)
			{
				// When reuse is false, null is passed in place of name.
				Ⴓ(reuse ? name : null, target, user, password, options, false, ref session, ref channel);
			}
			// A null data array throws here. The cast of size to uint wraps negative values, so -1
			// becomes 4294967295.
			if (data.Length == 0)
			{
				return ႭႷ(name, ref session, ref channel, (uint)size);
			}
			return Ⴅ(name, data, reuse, ref session, ref channel, ref extra, flag, (uint)size);
		}
		static SessionChannel()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}

}

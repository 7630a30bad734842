/*
 * Wraps an EncryptionSession kept in a search-state struct and releases it through
 * HandleBase.Release when disposed or finalized. Configure stores eight settings, split between
 * that struct and the flag and tag fields. MatchesSettings compares a candidate set of the same
 * eight values and returns false at the first difference. Equals compares the attached sessions by
 * Key and Handle.
 */
using System;
using System.Data;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class EncryptorEventHandler : IDisposable
	{
		private bool disposed;

		private bool flag;

		private string tag;

		private nsoftware.IPWorksEncrypt.DefaultEDSAEvents.SearchState state;

		public EncryptorEventHandler(EncryptionSession session)
		{
			state.Context = null;
			disposed = false;
			state.Context = session as EncryptionSession;
		}

		~EncryptorEventHandler()
		{
			// Dispose(bool) never reads its argument, so the finalizer releases the session
			// exactly as Dispose() does.
			Dispose(disposing: false);
		}

		public EncryptionSession GetSession()
		{
			return state.Context as EncryptionSession;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			QueryParser3.Release((object)this, 370, 340);
		}

		private void Dispose(bool disposing)
		{
			// Release runs at most once and only when a session is attached. Its exceptions are
			// swallowed and Context is cleared anyway, so later calls do nothing.
			if (!disposed && state.Context != null)
			{
				try
				{
					HandleBase.Release(state.Context);
				}
				catch
				{
				}
				finally
				{
					state.Context = null;
				}
			}
			disposed = true;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (!(obj is EncryptorEventHandler))
			{
				return false;
			}
			EncryptorEventHandler other = obj as EncryptorEventHandler;
			// A handler without a session equals nothing, not even itself.
			if (state.Context == null)
			{
				return false;
			}
			if (other.GetSession() == null)
			{
				return false;
			}
			if (state.Context.Key != other.GetSession().Key)
			{
				return false;
			}
			return state.Context.Handle == other.GetSession().Handle;
		}

		public override int GetHashCode()
		{
			// The hash comes from object identity, not from the session's Key or Handle.
			return base.GetHashCode();
		}

		public void Configure(int position, bool isFound, bool flag, bool isDone, int length, string label, string tag, IntPtr handle)
		{
			state.Position = position;
			state.IsFound = isFound;
			this.flag = flag;
			state.IsDone = isDone;
			state.Length = length;
			state.Label = label;
			this.tag = tag;
			state.Handle = handle;
		}

		public bool MatchesSettings(int position, bool isFound, bool flag, bool isDone, int length, string label, string tag, IntPtr handle)
		{
			if (state.Position != position)
			{
				return false;
			}
			if (state.IsFound != isFound)
			{
				return false;
			}
			if (this.flag != flag)
			{
				return false;
			}
			if (state.IsDone != isDone)
			{
				return false;
			}
			if (state.Length != length)
			{
				return false;
			}
			// A null stored label matches only a null candidate. Otherwise the comparison goes
			// through KeysEqual, and tag below follows the same rule.
			if (state.Label == null)
			{
				if (label != null)
				{
					return false;
				}
			}
			else if (!SmpSessionTable.KeysEqual<string, string>(state.Label, label, 'ƥ', 'ǋ'))
			{
				return false;
			}
			if (this.tag == null)
			{
				if (tag != null)
				{
					return false;
				}
			}
			else if (!SmpSessionTable.KeysEqual<string, string>(this.tag, tag, 'ǡ', 'Ə'))
			{
				return false;
			}
			return TDS.Core.TDS_ParamsFMt.IsSamePointer(state.Handle, handle, 312, 309);
		}

		static EncryptorEventHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

using System;
using System.Collections;
using System.Security.Cryptography;
using nsoftware.IPWorks;

namespace DataAccess
{
	internal partial class ConnectionStringParser3 : DataChannelBase, IClientSession
	{
		static ConnectionStringParser3()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Recursively walks from entry to its issuer: an entry whose key name and source name
		/// differ is looked up among Entries by source name, and each issuer whose signature check
		/// passes is appended to chain before recursing from it.
		/// </summary>
		private void WriteEntries(DigestBuilder entry, ItemList chain)
		{
			object obj = GetKeyName(entry);
			IConvertible convertible = this.GetSourceName(entry);
			// When key name equals source name the entry is treated as its own issuer, so the walk
			// stops without adding anything.
			bool flag = !SmpSessionTable.KeysEqual<string, string>(obj as string, convertible as string, 'ƿ', 'Ǒ');
			if (flag)
			{
				for (int i = 0; i < this.Entries.CountItems(); i++)
				{
					object obj2 = this.Entries.GetValueAt(i);
					object obj3 = GetKeyName((obj2 as SqlSettings).ActiveSession);
					bool flag2 = SmpSessionTable.KeysEqual<string, string>((string)convertible, obj3 as string, 'P', '>');
					if (flag2)
					{
						// Candidates are only decoded once their key name matches this entry's
						// source name, so non-matching entries cost no decryption.
						byte[] text = StringDecoder.DecryptWithKey(this.GetPayloadBytes(((SqlSettings)obj2).ActiveSession), ResponseParser.DecodeStringFromTable(6, 851946228, 'ò'));
						ConnectionDescriptor descriptor = new ConnectionDescriptor(text);
						try
						{
							// A CryptographicException from verification is swallowed so the
							// search moves on to the next candidate with the same name.
							bool flag3 = KeyExporter.VerifySignature(entry.Certificate, descriptor);
							if (flag3)
							{
								MelmeTro.core.ValueResultSet.AddItem<object, ArrayList>(chain, descriptor, 431, 414);
								this.WriteEntries(((SqlSettings)obj2).ActiveSession, chain);
								// Only the first verified issuer is followed; later matches are
								// ignored.
								return;
							}
						}
						catch (CryptographicException)
						{
						}
					}
				}
				// If no candidate verifies, the chain ends at the last entry added.
				return;
			}
		}

		/// <summary>
		/// Writes one row per stored entry, in Entries order, always passing false as the last
		/// argument.
		/// </summary>
		public virtual void AttachSession(CertificateBuilder writer)
		{
			for (int i = 0; i < this.Entries.CountItems(); i++)
			{
				object obj = ((SqlSettings)this.Entries.GetValueAt(i)).ActiveSession;
				writer.AddRow(StringDecoder.DecryptWithKey(this.GetPayloadBytes(obj as DigestBuilder), ResponseParser.DecodeStringFromTable(4, 851946230, ';')), GetKeyName(obj as DigestBuilder), this.GetSourceName(obj as DigestBuilder), this.GetDescriptionText(obj as DigestBuilder), false);
			}
		}

		/// <summary>
		/// Direct session operations all throw AppException with code 702.
		/// </summary>
		public virtual void OpenSession(string host, int port, int timeout, int flags, ConnectionDescriptor descriptor, ProfileSettings2 profile, ItemList items, string user, int mode, string password, string options)
		{
			throw new AppException(702, ECertMgr.DecodeString(10, 2, 675223575));
		}

		public virtual byte[] GetSessionBytes(string name)
		{
			throw new AppException(702, ECertMgr.DecodeString(1, 2, 675223575));
		}

		public virtual void UpdateSession(string name, string value, string options, int mode)
		{
			throw new AppException(702, ECertMgr.DecodeString(12, 1, 675223572));
		}

		public virtual void UpdateSessionBytes(byte[] data, string name, string options, int mode)
		{
			throw new AppException(702, ECertMgr.DecodeString(mode, 6, 675223571));
		}

		public virtual void OpenSessionShort(string host, int port, int timeout, int flags, ConnectionDescriptor descriptor, ProfileSettings2 profile, ItemList items, string user, int mode, string password)
		{
			throw new AppException(702, ECertMgr.DecodeString(timeout, 5, 675223568));
		}

		public virtual string ComputeSessionHash(byte[] data, long position, int offset, int length, string algorithm)
		{
			throw new AppException(702, ECertMgr.DecodeString(offset, 3, 675223574));
		}

		public virtual IntPtr GetSessionHandle()
		{
			throw new AppException(702, ECertMgr.DecodeString(14, 7, 675223570));
		}

		public virtual void SetSessionHandle(IntPtr handle)
		{
			throw new AppException(702, ECertMgr.DecodeString(3, 2, 675223575));
		}
	}
}

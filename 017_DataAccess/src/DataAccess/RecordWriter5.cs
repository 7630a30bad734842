/*
 * Produces a signature or hash over a cache entry's key and appends the transformed output to the
 * caller's result buffer. WriteRecord first forwards options and builds the cache entry. It then
 * matches the algorithm name against four recognised names to pick one of three processing paths,
 * and throws error 602 for any other name. The chosen path consumes the key bytes, and the result
 * text is forwarded as a final option.
 */
using System;
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class RecordWriter5 : OptionParser
	{
		/// <summary>
		/// Auto layout lets the runtime order these fields freely, so the struct's memory layout
		/// cannot be relied on for interop.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ReadState
		{
			internal SftpServerAdapter Kind;

			internal int Offset;

			internal int Length;

			internal byte[] Buffer;

			internal int Index;

			internal int Capacity;

			internal bool IsEndOfData;

			internal string Label;

			internal ProfileSettings Encoding;

			internal string Path;

			internal string Source;

			internal bool IsOpen;

			internal bool IsDirty;

			internal int Flags;
		}

		public void WriteRecord(
			string entryKey,
			string entryValue,
			bool firstFlag,
			bool secondFlag,
			string algorithm,
			ConnectionDescriptor descriptor,
			ByteWriter data,
			ByteBuffer6 result
		)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			RsaSession rsa = new RsaSession(null, new object());
			DsaDataStream dsa = new DsaDataStream(null, new object());
			HashStream hash = new HashStream(null, new object());
			ResultCache cache = new ResultCache();
			// Stays -1 only until the algorithm match below, because every branch that does not
			// throw sets it to 0, 1 or 2.
			int kind = -1;
			this.ForwardOptionTwo(ResponseParser.DecodeStringFromTable(3, 851905469, '\u000E'));
			this.ForwardOptionTwo(this.ReadStringOption(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 8, 675241956), algorithm));
			cache.ႠႥ(this.GetTarget());
			cache.AddEntry(entryValue, StringResolver.DecodeString(13L, null, 994108713, 7), firstFlag, secondFlag, ResponseParser.DecodeStringAlternate(5, 333513047, 'Ë'));
			cache.UpdateEntry(entryKey, true);
			// The input that gets signed or hashed is the entry's key text, read after UpdateEntry
			// has applied entryKey.
			buffer.AppendText(cache.GetKey());

			if (OptionParser.MatchOption(algorithm, StringResolver.DecodeString(12L, null, 994087923, 4)))
			{
				rsa.SetKeyLength(2);
				kind = 0;
			}
			else if (OptionParser.MatchOption(algorithm, nsoftware.IPWorks.ECertMgr.Ⴍ(4, 0, 675241819)))
			{
				rsa.SetKeyLength(0);
				kind = 0;
			}
			else if (OptionParser.MatchOption(algorithm, DaemonDataSourceFactory.ResolveName('n', 0, 1485158925, typeof(Community.CsharpSqlite.Sqlite3.InitData))))
			{
				dsa.SetHashSeed(0);
				kind = 1;
			}
			else if (OptionParser.MatchOption(algorithm, ResponseParser.DecodeStringFromTable(2, 851902489, '\u0091')))
			{
				kind = 2;
			}
			else
			{
				// An unrecognised name fails here before any bytes are processed, and the
				// algorithm is included in the error message.
				throw new AppException(602, this.ReadStringOption(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MIRORELRegex), 4, 1094151843), algorithm));
			}

			byte[] bytes = StringDecoder.EncodeToBytesRaw(buffer.GetText());
			if (kind == 0)
			{
				rsa.SetKeyHandle(descriptor);
				rsa.SetMessage(bytes);
				rsa.Sign();
				result.AppendText(StringDecoder.DecodeAll(StringDecoder.TransformBytes(rsa.ReadPayload(), false)));
			}
			else if (kind == 1)
			{
				dsa.SetLocalKey(descriptor);
				dsa.StoreReceivedBytes(bytes);
				dsa.BeginSession();
				result.AppendText(StringDecoder.DecodeAll(StringDecoder.TransformBytes(dsa.GetDataBytes(), false)));
			}
			else if (kind == 2)
			{
				hash.SetFinalized(false);
				hash.SetFlags(11);
				hash.SetData(bytes);
				// The extra data is passed as scratch only when it holds bytes, so an empty
				// ByteWriter leaves the hash stream's scratch unset.
				if (data.ReadCount() > 0)
				{
					hash.SetScratch(data.ReadBytes());
				}
				hash.ProcessStream();
				result.AppendText(StringDecoder.DecodeAll(StringDecoder.TransformBytes(hash.ComputeHash(), false)));
			}

			// Runs for every recognised algorithm, after that path's output has been appended to
			// result.
			this.ForwardOptionTwo(this.ReadStringOption(ResponseParser.DecodeStringAlternate(2, 333563723, 'Ø'), result.GetText()));
		}

		static RecordWriter5()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

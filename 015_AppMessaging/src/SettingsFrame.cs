/*
 * Builds and parses HTTP/2 SETTINGS frames, where each setting is a 16-bit id followed by a 32-bit
 * value. The fields start at -1 (NoSettingValue), meaning not present. Serialize writes only the
 * fields that differ from -1, in id order 1 to 6, and Deserialize fills fields from whatever
 * entries the payload holds.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// SETTINGS frame (Type = 0x04)
	/// </summary>
	internal sealed class SettingsFrame : Frame
	{

		public const int HeaderTableSizeId = 1;

		public const int HeaderTableSizeSettingId = 1;//refer rfc7540 11.3.

		public const int EnablePushId = 2;//refer rfc7540 11.3.

		public const int MaxConcurrentStreamsId = 3;//refer rfc7540 11.3.

		public const int InitialWindowSizeId = 4;//refer rfc7540 11.3.

		public const int MaxFrameSizeId = 5;//refer rfc7540 11.3.

		public const int MaxHeaderListSizeId = 6;//refer rfc7540 11.3.

		/// <summary>
		/// Every field uses -1 for absent, so -1 itself can never be sent as a value.
		/// </summary>
		private int headerTableSize = -1;//refer rfc7540 6.5.2.

		private int enablePush = -1;//refer rfc7540 6.5.2.

		private int maxConcurrentStreams = -1;//refer rfc7540 6.5.2.

		private int initialWindowSize = -1;//refer rfc7540 6.5.2.

		private int maxFrameSize = -1;//refer rfc7540 6.5.2.

		private int maxHeaderListSize = -1;//refer rfc7540 6.5.2.

		public const int NoSettingValue = -1;

		public int GetHeaderTableSize()
		{
			return this.headerTableSize;
		}

		public int GetEnablePush()
		{
			return enablePush;
		}

		public int GetMaxConcurrentStreams()
		{
			return maxConcurrentStreams;
		}

		public int GetInitialWindowSize()
		{
			return this.initialWindowSize;
		}

		public new int GetStreamId()
		{
			return maxFrameSize;
		}

		public int GetMaxHeaderListSize()
		{
			return this.maxHeaderListSize;
		}

		public void SetHeaderTableSize(int value)
		{
			this.headerTableSize = value;
		}

		public void SetEnablePush(int value)
		{
			this.enablePush = value;
		}

		public void SetMaxConcurrentStreams(int value)
		{
			this.maxConcurrentStreams = value;
		}

		public void SetInitialWindowSize(int value)
		{
			this.initialWindowSize = value;
		}

		public void SetMaxFrameSize(int value)
		{
			this.maxFrameSize = value;
		}

		public void SetMaxHeaderListSize(int value)
		{
			this.maxHeaderListSize = value;
		}

		/// <summary>
		/// Tests flag bit 0x1, the SETTINGS ACK flag, through HeaderTableSizeId, which also equals
		/// 1.
		/// </summary>
		public bool IsAck()
		{
			return (GetFlags() & SettingsFrame.HeaderTableSizeId) == SettingsFrame.HeaderTableSizeId;
		}

		public void SetAck()
		{
			SetFlags(GetFlags() | SettingsFrame.HeaderTableSizeId);
		}

		public override byte[] Serialize()
		{

			// Each present setting adds 6 bytes. With only initialWindowSize and maxFrameSize set
			// the payload is 12 bytes, and with none set it is empty, as an ACK requires.
			ByteReader buffer = new ByteReader();

			if (headerTableSize != -1)
			{
				buffer.WriteInt16(SettingsFrame.HeaderTableSizeSettingId);
				buffer.WriteInt32(headerTableSize);
			}
			if (enablePush != -1)
			{
				buffer.WriteInt16(SettingsFrame.EnablePushId);
				buffer.WriteInt32(enablePush);
			}
			if (maxConcurrentStreams != -1)
			{
				buffer.WriteInt16(SettingsFrame.MaxConcurrentStreamsId);
				buffer.WriteInt32(maxConcurrentStreams);
			}
			if (this.initialWindowSize != -1)
			{
				buffer.WriteInt16(SettingsFrame.InitialWindowSizeId);
				buffer.WriteInt32(this.initialWindowSize);
			}
			if (maxFrameSize != -1)
			{
				buffer.WriteInt16(SettingsFrame.MaxFrameSizeId);
				buffer.WriteInt32(maxFrameSize);
			}
			if (maxHeaderListSize != -1)
			{
				buffer.WriteInt16(SettingsFrame.MaxHeaderListSizeId);
				buffer.WriteInt32(maxHeaderListSize);
			}

			// Type 4 is SETTINGS; the base Serialize then adds the 9-byte header.
			SetFrameType(SettingsFrameType);
			SetPayload(buffer.ToArray());//refer rfc7540 11.3.

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{

			base.Deserialize(data);

			ByteReader reader = new ByteReader(base.GetPayload());

			// Consumes 6-byte entries until the payload is used up. A repeated id keeps the last
			// value, and ids absent from the payload leave their fields as they were.
			while (reader.Available() > 0)
			{
				int id = reader.ReadInt16();//ID
				switch (id)
				{
					case SettingsFrame.HeaderTableSizeSettingId:
						headerTableSize = reader.ReadInt32();
						break;
					case SettingsFrame.EnablePushId:
						enablePush = reader.ReadInt32();
						break;
					case SettingsFrame.MaxConcurrentStreamsId:
						maxConcurrentStreams = reader.ReadInt32();
						break;
					case SettingsFrame.InitialWindowSizeId:
						this.initialWindowSize = reader.ReadInt32();
						break;
					case SettingsFrame.MaxFrameSizeId:
						maxFrameSize = reader.ReadInt32();
						break;
					case SettingsFrame.MaxHeaderListSizeId:
						maxHeaderListSize = reader.ReadInt32();
						break;
					default:
						// An unknown id still has its 32-bit value read so the next entry stays
						// aligned; the value is then discarded.
						reader.ReadInt32();//refer rfc7540 6.5.1.
						break;
				}
			}
		}
	}
}

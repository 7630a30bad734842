/*
 * Builds and parses a PRIORITY payload of five bytes: a 32-bit stream dependency followed by one
 * weight byte.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	/// <summary>
	/// PRIORITY frame (Type = 0x02)
	/// </summary>
	internal sealed class PriorityFrame : Frame
	{
		/// <summary>
		/// Written and read as all 32 bits, with no bit masked off.
		/// </summary>
		private int streamDependency;

		/// <summary>
		/// Weight (8bit)
		/// </summary>
		private int weight;

		public void SetStreamDependency(int value)
		{
			streamDependency = value;
		}

		public void SetWeight(int value)
		{
			weight = value;
		}

		public int GetStreamDependency()
		{
			return streamDependency;
		}

		public int GetWeight()
		{
			return weight;
		}

		public override byte[] Serialize()
		{

			ByteReader buffer = new ByteReader();
			buffer.WriteInt32(streamDependency);
			// The cast keeps only the low 8 bits, so weights outside 0..255 wrap; Deserialize
			// reads the byte back as unsigned.
			buffer.WriteByte((byte)weight);

			SetFrameType(PriorityFrameType);
			SetPayload(buffer.ToArray());

			return base.Serialize();

		}

		public override void Deserialize(byte[] data)
		{
			base.Deserialize(data);
			ByteReader reader = new ByteReader(GetPayload());
			streamDependency = reader.ReadInt32();
			weight = reader.ReadByte() & 0x00FF;
		}
	}
}

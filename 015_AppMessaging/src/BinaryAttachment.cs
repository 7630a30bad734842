/*
 * Holds a file name, a byte payload and an inline flag for one attachment, all taken by the
 * constructor; afterwards only the payload can be replaced, through SetData.
 */
using System;
namespace App.Messaging
{

	internal sealed class BinaryAttachment : CloneableBase
	{
		private System.String fileName = "";
		private byte[] data = new byte[0];
		private bool inline;


		public BinaryAttachment(System.String fileName, byte[] data, bool inline) : base()
		{
			this.fileName = fileName;
			// The array passed in is stored as given, so later changes made by the caller to that
			// array show through GetData.
			this.data = data;
			this.inline = inline;
		}

		/// <summary>名前を返す
		/// 
		/// </summary>

		public System.String GetFileName()
		{
			return fileName;
		}

		/// <summary>データ部を返す
		/// 
		/// </summary>

		public byte[] GetData()
		{
			return data;
		}

		public bool IsInline()
		{
			return inline;
		}

		/// <summary>データを設定する(byte配列)
		/// 
		/// </summary>

		public void SetData(byte[] value)
		{
			data = StringUtil2.CloneBytes(value);
		}

		/// <summary>オブジェクトをコピーして返す
		/// 
		/// </summary>

		public override System.Object Clone()
		{
			// MemberwiseClone is shallow, so the copy refers to the same data array as this
			// instance.
			return MemberwiseClone();
		}
	}

}

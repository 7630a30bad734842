/*
 * Holds a name, a byte payload and an enabled flag as a record, and offers a generic helper that
 * switches a TextBox's system password character on or off.
 */
using System.Windows.Forms;

namespace DataAccess
{
	internal sealed class MaskedTextSettings : RecordBase
	{
		private bool enabled;
		private FeedSession.StringHolder nameHolder;

		/// <summary>
		/// Runs once, before the first instance is created or any static member is used, so the
		/// resolver registration precedes every use of this type.
		/// </summary>
		static MaskedTextSettings()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public MaskedTextSettings(string name, byte[] data, bool isEnabled)
		{
			this.nameHolder = new FeedSession.StringHolder();
			this.nameHolder.Text = "";
			this.Payload = new byte[0];
			this.enabled = false;
			this.nameHolder.Text = name;
			base.Payload = data;
			this.enabled = isEnabled;
		}

		public string GetOsMajorVersion()
		{
			return this.nameHolder.Text;
		}

		public byte[] GetData()
		{
			return base.Payload;
		}

		public bool IsEnabled5()
		{
			return this.enabled;
		}

		public void SetData(byte[] data)
		{
			base.Payload = StringDecoder.CloneBytes(data);
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the copy shares the same name holder and payload array;
		/// changing the holder's text shows in both.
		/// </summary>
		public override object Clone()
		{
			return base.MemberwiseClone();
		}

		internal static void ApplyPasswordMode<T>(T textBox, bool usePasswordChar, int key, short salt) where T : TextBox
		{
			textBox.UseSystemPasswordChar = usePasswordChar;
		}
	}
}

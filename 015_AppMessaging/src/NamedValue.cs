using App.Messaging;

namespace App.Messaging
{
	internal sealed class NamedValue : CloneableBase
	{
		private string name;

		private string value;

		private bool enabled;

		/// <summary>
		/// Defaults to an empty name and value, enabled.
		/// </summary>
		public NamedValue() : this("", "", true)
		{
		}

		public NamedValue(string name, string value) : this(name, value, true)
		{
		}

		public NamedValue(string name, string value, bool enabled)
		{
			this.name = name;
			this.value = value;
			this.enabled = enabled;
		}

		public string GetName()
		{
			return this.name;
		}

		public string GetValue()
		{
			return this.value;
		}

		public bool IsEnabled()
		{
			return this.enabled;
		}

		public void SetName(string name)
		{
			this.name = name;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}

		/// <summary>
		/// This is a shallow copy. The fields are an immutable string pair and a bool, so the clone
		/// never shares mutable state with its source.
		/// </summary>
		public override object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}

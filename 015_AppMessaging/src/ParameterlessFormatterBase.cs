namespace App.Messaging
{
	/// <summary>
	/// Base of the formatters that also run when the attribute does not exist; the value is then
	/// null.
	/// </summary>
	internal abstract class ParameterlessFormatterBase : FormatterBase
	{
		protected override bool RequiresValue()
		{
			return false;
		}

		public override string Format(string value, string[] args)
		{
			return ApplyAllowNull(value, args);
		}

		public virtual string ApplyAllowNull(string value, string[] args)
		{
			return value;
		}
	}
}

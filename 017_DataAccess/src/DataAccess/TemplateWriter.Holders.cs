namespace DataAccess
{
	// The holders of TemplateWriter (TemplateWriter.cs, left out of the build) that other classes
	// keep or name as a decoder type key.
	internal partial class TemplateWriter
	{
		/// <summary>
		/// Pairs a display label with its type value for one field.
		/// </summary>
		protected internal sealed class FieldBinding {
			public string Name;
			public string Value;
			public FieldBinding(string name, string value) {
				this.Name = name;
				this.Value = value;
			}
			static FieldBinding() {
				QueryNormalizer2.RegisterResourceResolver();
			}
		}

		internal sealed class ContextHolder {
			internal BigNumber4 Context;
			internal ContextHolder() {
			}
		}
	}
}

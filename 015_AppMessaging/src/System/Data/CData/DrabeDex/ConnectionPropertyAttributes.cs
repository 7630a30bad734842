using System;

namespace System.Data.CData.DrabeDex {
	/// <summary>
  /// An attribute for marking "custom" candidate properties for design-time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=false)]
  public sealed class CandidateValueAttribute : Attribute {
		/// <summary>
		/// Holds a comma-separated list that the converter splits into design-time choices.
		/// </summary>
		private String _value;


		public string Value {
			get {
				return _value;
			}
		}

    public CandidateValueAttribute(string value) {
			_value = value;
		}
  }

	/// <summary>
  /// An attribute for setting a property as non-browsable at runtime.
	/// </summary>
  [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
  public sealed class MyBrowsableAttribute : Attribute {
  /// <summary>
  /// Defaults to zero when the attribute is applied without setting NamedInt.
  /// </summary>
  int namedInt = 0;

  public MyBrowsableAttribute() {}

    public int NamedInt {
      get { return namedInt; }
      set { namedInt = value; }
    }
}	
}

/*
 * Defines an attribute that passes its name to the description base and keeps its own copy, so
 * Name can be read or replaced by a subclass through RawName. Equality and the hash use only that
 * name.
 */
using System;

namespace App.Messaging {
	[AttributeUsage(AttributeTargets.All)]
	class NamedAttribute : System.ComponentModel.DescriptionAttribute {
		/// <summary>
		/// The new modifier hides the base class Default; this instance has an empty name, since
		/// the default constructor passes string.Empty.
		/// </summary>
		public static readonly new NamedAttribute Default = new NamedAttribute();


		//一致するかどうかを判定する
		public override Boolean Equals(Object obj)
		{
			if (obj == this) return true;

			NamedAttribute other = obj as NamedAttribute;
			// A null or non-matching type gives false; names are compared with string ==, which is
			// ordinal and case-sensitive.
			return ((other != null) && (other.Name == this.Name));
		}


		//ハッシュコードを取得する関数
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		//デフォルトコンストラクタ
		public NamedAttribute() : this(string.Empty) {}

		//コンストラクタ
		public NamedAttribute(string name) : base(name)
		{
			this.rawName = name;
		}

		protected string RawName {
			get { return rawName; }
			set { rawName = value; }
		}
    
		private String rawName;
		/// <summary>
		/// Virtual so a subclass can return a different name; by default it returns whatever
		/// RawName holds, which a subclass may also set.
		/// </summary>
		public virtual String Name {
			get { return this.RawName; }
		}
	}
}

/*
 * Defines an attribute that carries a category name, uses "Default" when built without one, and
 * compares and hashes by that name alone.
 */
using System;
using System.Data.Common;

namespace App.Messaging {
	[AttributeUsage(AttributeTargets.All)]
	class LabelAttribute : System.ComponentModel.CategoryAttribute {
		//一致するかどうかを判定する
		public override Boolean Equals(Object obj)
		{
			return ((obj == this) || (obj is LabelAttribute) && (Name.Equals(((LabelAttribute)obj).Name)));
		}
		//ハッシュコードを取得する関数
		public override int GetHashCode()
		{
			// Equality and the hash both depend only on Name, so two labels with the same name
			// behave as one key in a hashed collection.
			return Name.GetHashCode();
		}
    
		//デフォルトコンストラクタ
		public LabelAttribute() : this("Default") {}
		//コンストラクタ
		public LabelAttribute(string name) : base(name)
		{
			this.label = name;
		}
    
		private string label;
		public string Name {
			get { return this.label; }
		}
	}
}

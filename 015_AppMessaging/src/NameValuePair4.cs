/*
 * Holds one name/value string pair. Duplicate makes a shallow copy, FromObject makes a
 * type-checked copy and AreEqual compares two pairs while accepting null.
 */
using System;
namespace App.Messaging
{
	internal sealed class NameValuePair4
	{

		private string name;

		private string value;

		// コンストラクタ
		public NameValuePair4() : this("", "")
		{
		}

		public NameValuePair4(string name, string value)
		{

			this.name = name;
			this.value = value;
		}

		public string GetName()
		{
			return name;
		}

		public string GetValue()
		{
			return value;
		}

		public object Duplicate()
		{
			return MemberwiseClone();
		}

		// パラメータのオブジェクトをコピーして返す。
		public static NameValuePair4 FromObject(object source)
		{
			if (source == null)
			{
				return null;
			}

			// A null source gives null. A non-null source of another type gives a pair whose two
			// strings are both empty.
			NameValuePair4 copy = new NameValuePair4();

			if (source is NameValuePair4)
			{
				NameValuePair4 original = (NameValuePair4) source;
				copy.name = original.name;
				copy.value = original.value;
			}

			return copy;
		}

		// 二つのオブジェクトを比較して差が無い場合にTRUEを返す。
		public static bool AreEqual(object first, object second)
		{

			// Null counts as a pair of two empty strings, so AreEqual(null, new NameValuePair4())
			// returns true. A non-null argument of another type throws InvalidCastException.
			NameValuePair4 left = first == null ? new NameValuePair4() : (NameValuePair4) first;
			NameValuePair4 right = second == null ? new NameValuePair4() : (NameValuePair4) second;

			return left.name.Equals(right.name) && left.value.Equals(right.value);
		}
	}
}

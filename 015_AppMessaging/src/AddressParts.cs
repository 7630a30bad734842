/*
 * Holds the six parts of a postal address as strings, each starting empty. Values go in and come
 * out through paired setters and getters. FromObject builds a field-by-field copy, and AreEqual
 * compares two instances by ordinal string equality of all six fields. Reset puts an instance back
 * into the all-empty state that the constructor also produces.
 */
using System;
namespace App.Messaging
{

	using System;
	

	internal sealed class AddressParts
	{
		private System.String line1 = "";
		private System.String line2 = "";
		private System.String city = "";
		private System.String region = "";
		private System.String postalCode = "";
		private System.String country = "";

		public AddressParts() : base()
		{
			// The constructor calls Reset, so a new instance is in the same state as one that has
			// just been reset, with all six fields set to "".
			Reset();
		}

		/// <summary>  オブジェクトの初期化を行う
		/// 
		/// <p> オブジェクトを初期化します。
		/// 読み込まれたプロパティは破棄されます。
		/// </p>
		/// </summary>

		public void Reset()
		{
			line1 = "";
			city = "";
			line2 = "";
			region = "";
			postalCode = "";
			country = "";
		}

		public void SetLine1(System.String value)
		{
			line1 = value;
		}

		public void SetLine2(System.String value)
		{
			line2 = value;
		}

		public void SetCity(System.String value)
		{
			city = value;
		}

		public void SetRegion(System.String value)
		{
			region = value;
		}

		public void SetPostalCode(System.String value)
		{
			postalCode = value;
		}

		public void SetCountry(System.String value)
		{
			country = value;
		}

		public System.String GetLine1()
		{
			return line1;
		}

		public System.String GetLine2()
		{
			return line2;
		}

		public System.String GetCity()
		{
			return city;
		}

		public System.String GetRegion()
		{
			return region;
		}

		public System.String GetPostalCode()
		{
			return postalCode;
		}

		public System.String GetCountry()
		{
			return country;
		}

		/// <summary>  プロパティをコピーして返す
		/// </summary>

		public System.Object Clone()
		{
			// MemberwiseClone makes a shallow copy, but every field is an immutable string, so
			// changes to the copy never show in the original.
			return MemberwiseClone();
		}

		/// <summary>  パラメータのオブジェクトをコピーして返す
		/// </summary>
		/// <param name="source">コピーするオブジェクトを指定します
		/// 
		/// </param>

		public static AddressParts FromObject(System.Object source)
		{
			// A null source gives null. A non-null source of any other type gives a new all-empty
			// instance rather than null.
			if (source == null)
			{
				return null;
			}

			AddressParts copy = new AddressParts();

			if (source is AddressParts)
			{
				AddressParts original = (AddressParts) source;
				copy.line1 = original.line1;
				copy.line2 = original.line2;
				copy.city = original.city;
				copy.region = original.region;
				copy.postalCode = original.postalCode;
				copy.country = original.country;
			}

			return copy;
		}

		/// <summary>  二つのオブジェクトを比較して差が無い場合にTRUEを返す。
		/// </summary>
		/// <param name="first">オブジェクト１を指定</param>
		/// <param name="second">オブジェクト２を指定
		/// 
		/// </param>

		public static bool AreEqual(System.Object first, System.Object second)
		{

			// A null argument stands in as a fresh all-empty instance, so AreEqual(null, new
			// AddressParts()) returns true. A non-null argument of another type throws
			// InvalidCastException at this cast.
			AddressParts left = first == null ? new AddressParts() : (AddressParts) first;
			AddressParts right = second == null ? new AddressParts() : (AddressParts) second;

			return left.line1.Equals(right.line1) && left.line2.Equals(right.line2) && left.city.Equals(right.city) && left.region.Equals(right.region) && left.postalCode.Equals(right.postalCode) && left.country.Equals(right.country);
		}
	}
}

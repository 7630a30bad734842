/*
 * Holds one VTIMEZONE component as strings: an identifier, last-modified time and URL, a STANDARD
 * and a DAYLIGHT group of start, rule, two offsets and name, plus raw source text and a version.
 * Values come in either through the setters or through Parse, which reads them from an
 * XmlMarkupParser by path. They go out through Serialize, which writes them as VTIMEZONE property
 * lines with CalDavClient.WriteValueProperty. The constructor calls Reset, so no field starts
 * null. FromObject copies another instance, and AreEqual compares two, treating null as an empty
 * instance.
 */
using System;
namespace App.Messaging
{
	using System;


	/// <summary>  タイムゾーンを保持するオブジェクトです。
	/// 
	/// <p> タイムゾーンを保持し、データの設定、読み込み、VTIMEZONE形式文字列への書き出しが行えます。
	/// </p>
	/// </summary>

	internal sealed class VTimeZoneData
	{
		private System.String tzid;
		/// <summary>
		/// Besides Reset, only the accessors, Clone, FromObject and AreEqual touch version;
		/// Serialize, Parse and HasData leave it out.
		/// </summary>
		private System.String version;
		private System.String lastModified;
		private System.String tzUrl;
		private System.String standardStart;
		private System.String standardRrule;
		private System.String standardOffsetFrom;
		private System.String standardOffsetTo;
		private System.String standardTzName;
		private System.String daylightStart;
		private System.String daylightRrule;
		private System.String daylightOffsetFrom;
		private System.String daylightOffsetTo;
		private System.String daylightTzName;
		/// <summary>
		/// Filled by Parse from GetOpenTagText or by SetRawSource; Serialize does not write it, but
		/// HasData counts it, so a non-empty value alone is enough to make Serialize produce
		/// output.
		/// </summary>
		private System.String rawSource;

		/// <summary>  タイムゾーンオブジェクトを構築する。
		/// </summary>

		public VTimeZoneData() : base()
		{
			// Fields get their starting values only in Reset, so without this call every Length
			// check in HasData and every Equals in AreEqual would meet null strings.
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
			// version goes back to "2.0", not to empty, and every other field is cleared to an
			// empty string.
			tzid = "";
			version = "2.0";
			lastModified = "";
			tzUrl = "";
			standardStart = "";
			standardRrule = "";
			standardOffsetFrom = "";
			standardOffsetTo = "";
			standardTzName = "";
			daylightStart = "";
			daylightRrule = "";
			daylightOffsetFrom = "";
			daylightOffsetTo = "";
			daylightTzName = "";
			rawSource = "";
		}

		/// <summary>  いずれかの要素が空でないかどうか
		/// </summary>

		internal bool HasData()
		{
			// True as soon as one of the fourteen fields other than version is non-empty; a field
			// set to null can make this throw at its Length check.
			return tzid.Length > 0 || lastModified.Length > 0 || tzUrl.Length > 0 || rawSource.Length > 0 || standardStart.Length > 0 || standardRrule.Length > 0 || standardOffsetFrom.Length > 0 || standardOffsetTo.Length > 0 || standardTzName.Length > 0 || daylightStart.Length > 0 || daylightRrule.Length > 0 || daylightTzName.Length > 0 || daylightOffsetTo.Length > 0 || daylightOffsetFrom.Length > 0;
		}

		/// <summary>  VTIMEZONEの文字列を返す
		/// 
		/// </summary>

		public System.String Serialize()
		{
			// With nothing set, the result is the empty string rather than an empty BEGIN/END
			// pair.
			if (!HasData())
			{
				return "";
			}

			ByteBuffer2 buffer = new ByteBuffer2();
			CalDavClient.WriteValueProperty(buffer, "BEGIN", "VTIMEZONE");
			CalDavClient.WriteValueProperty(buffer, "TZID", tzid);
			CalDavClient.WriteValueProperty(buffer, "LAST-MODIFIED", lastModified);
			CalDavClient.WriteValueProperty(buffer, "URL", tzUrl);

			// A STANDARD block is written only when at least one of its five fields is non-empty,
			// and then all five properties are passed to WriteValueProperty, empty ones included.
			if (standardStart.Length > 0 || standardRrule.Length > 0 || standardOffsetFrom.Length > 0 || standardOffsetTo.Length > 0 || standardTzName.Length > 0)
			{
				CalDavClient.WriteValueProperty(buffer, "BEGIN", "STANDARD");
				CalDavClient.WriteValueProperty(buffer, "DTSTART", standardStart);
				CalDavClient.WriteValueProperty(buffer, "RRULE", standardRrule);
				CalDavClient.WriteValueProperty(buffer, "TZOFFSETFROM", standardOffsetFrom);
				CalDavClient.WriteValueProperty(buffer, "TZOFFSETTO", standardOffsetTo);
				CalDavClient.WriteValueProperty(buffer, "TZNAME", standardTzName);
				CalDavClient.WriteValueProperty(buffer, "END", "STANDARD");
			}

			// The same rule holds for DAYLIGHT, which is written after STANDARD, so a zone with
			// both gives the STANDARD block first.
			if (daylightStart.Length > 0 || daylightRrule.Length > 0 || daylightOffsetFrom.Length > 0 || daylightOffsetTo.Length > 0 || daylightTzName.Length > 0)
			{
				CalDavClient.WriteValueProperty(buffer, "BEGIN", "DAYLIGHT");
				CalDavClient.WriteValueProperty(buffer, "DTSTART", daylightStart);
				CalDavClient.WriteValueProperty(buffer, "RRULE", daylightRrule);
				CalDavClient.WriteValueProperty(buffer, "TZOFFSETFROM", daylightOffsetFrom);
				CalDavClient.WriteValueProperty(buffer, "TZOFFSETTO", daylightOffsetTo);
				CalDavClient.WriteValueProperty(buffer, "TZNAME", daylightTzName);
				CalDavClient.WriteValueProperty(buffer, "END", "DAYLIGHT");
			}

			CalDavClient.WriteValueProperty(buffer, "END", "VTIMEZONE");

			return buffer.GetString();
		}

		/// <summary>  パーサーからデータを読み込む。
		/// </summary>
		/// <param name="parser">パーサーオブジェクト
		/// 
		/// 
		/// </param>

		public void Parse(XmlMarkupParser parser)
		{
			ComponentReader reader = new ComponentReader();
			// Without a VTIMEZONE match the method returns with every field unchanged; it does not
			// call Reset, so values from earlier setters survive.
			if (!parser.HasXPathMatch("/VCALENDAR/VTIMEZONE"))
			{
				return;
			}
			parser.ValidateXPath("/VCALENDAR/VTIMEZONE");
			// rawSource is taken after ValidateXPath on the VTIMEZONE path and before any child
			// value is read.
			rawSource = parser.GetOpenTagText();

			// Every field except version and rawSource is then overwritten with whatever ReadValue
			// returns for its path, so version keeps its previous value, "2.0" after Reset.
			tzid = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/TZID");
			lastModified = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/LAST-MODIFIED");
			tzUrl = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/URL");
			standardStart = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/DTSTART");
			standardRrule = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/RRULE");
			standardOffsetFrom = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/TZOFFSETFROM");
			standardOffsetTo = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/TZOFFSETTO");
			standardTzName = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/STANDARD/TZNAME");

			daylightStart = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/DTSTART");
			daylightRrule = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/RRULE");
			daylightOffsetFrom = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZOFFSETFROM");
			daylightOffsetTo = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZOFFSETTO");
			daylightTzName = reader.ReadValue(parser, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZNAME");
		}

		/// <summary>  Zone identifierを設定する
		/// </summary>
		/// <param name="value">Zone identifierを指定</param>

		public void SetTzid(System.String value)
		{
			// Setters store the value as given, with no check, so a null here later reaches the
			// Length checks in HasData and Serialize and the Equals calls in AreEqual.
			tzid = value;
		}

		/// <summary>  バージョンを設定する
		/// </summary>
		/// <param name="value">バージョンを指定</param>

		public void SetVersion(System.String value)
		{
			version = value;
		}

		/// <summary>  最後に修正された時点を設定する
		/// </summary>
		/// <param name="value">最後に修正された時点を指定</param>

		public void SetLastModified(System.String value)
		{
			lastModified = value;
		}

		/// <summary>  タイムゾーン設定データのURLを設定する。
		/// </summary>
		/// <param name="value">タイムゾーン設定データのURLを指定</param>

		public void SetTzUrl(System.String value)
		{
			tzUrl = value;
		}

		/// <summary>  StandardTime開始時点を設定する
		/// </summary>
		/// <param name="value">StandardTime開始時点を指定</param>

		public void SetStandardStart(System.String value)
		{
			standardStart = value;
		}

		/// <summary>  StandardTimeの繰り返し規則を設定する。
		/// </summary>
		/// <param name="value">繰り返し規則を指定</param>

		public void SetStandardRrule(System.String value)
		{
			standardRrule = value;
		}

		/// <summary>  StandardTime開始前のオフセットを設定する。
		/// </summary>
		/// <param name="value">オフセットを指定 (例 "-0500" "+1345")</param>

		public void SetStandardOffsetFrom(System.String value)
		{
			standardOffsetFrom = value;
		}

		/// <summary>  StandardTimeのオフセットを設定する。
		/// </summary>
		/// <param name="value">オフセットを指定 (例 "-0500" "+1345")</param>

		public void SetStandardOffsetTo(System.String value)
		{
			standardOffsetTo = value;
		}

		/// <summary>  標準時間名を設定する。
		/// </summary>
		/// <param name="value">標準時間名を指定 (例 TZNAME:EST)</param>

		public void SetStandardTzName(System.String value)
		{
			standardTzName = value;
		}

		/// <summary>  サマータイム開始時点を設定する
		/// </summary>
		/// <param name="value">サマータイム開始時点を指定</param>

		public void SetDaylightStart(System.String value)
		{
			this.daylightStart = value;
		}

		/// <summary>  サマータイムの繰り返し規則を設定する。
		/// </summary>
		/// <param name="value">繰り返し規則を指定</param>

		public void SetDaylightRrule(System.String value)
		{
			daylightRrule = value;
		}

		/// <summary>  サマータイム開始前のオフセットを設定する。
		/// </summary>
		/// <param name="value">オフセットを指定 (例 "-0500" "+1345")</param>

		public void SetDaylightOffsetFrom(System.String value)
		{
			this.daylightOffsetFrom = value;
		}

		/// <summary>  サマータイムのオフセットを設定する。
		/// </summary>
		/// <param name="value">オフセットを指定 (例 "-0500" "+1345")</param>

		public void SetDaylightOffsetTo(System.String value)
		{
			daylightOffsetTo = value;
		}

		/// <summary>  サマータイム名を設定する。
		/// </summary>
		/// <param name="value">サマータイム名を指定</param>

		public void SetDaylightTzName(System.String value)
		{
			daylightTzName = value;
		}

		/// <summary>  オリジナルVTIMEZONEを設定する。
		/// </summary>
		/// <param name="value">オリジナルVTIMEZONEを指定</param>

		public void SetRawSource(System.String value)
		{
			rawSource = value;
		}

		/// <summary>  Zone identifierを返す。
		/// </summary>

		public System.String GetTzid()
		{
			return tzid;
		}

		/// <summary>  バージョンを返す。
		/// </summary>

		public System.String GetVersion()
		{
			return version;
		}

		/// <summary>  最後に修正された時点を返す。
		/// </summary>

		public System.String GetLastModified()
		{
			return lastModified;
		}

		/// <summary>  タイムゾーン設定データのURLを返す。
		/// </summary>
		public System.String GetTzUrl()
		{
			return tzUrl;
		}

		/// <summary>  StandardTime開始時点を返す。
		/// </summary>
		public System.String GetStandardStart()
		{
			return standardStart;
		}

		/// <summary>  StandardTimeの繰り返し規則を返す。
		/// </summary>
		public System.String GetStandardRrule()
		{
			return standardRrule;
		}

		/// <summary>  StandardTime開始前のオフセットを返す。
		/// </summary>
		public System.String GetStandardOffsetFrom()
		{
			return standardOffsetFrom;
		}

		/// <summary>  StandardTimeのオフセットを返す。
		/// </summary>
		public System.String GetStandardOffsetTo()
		{
			return standardOffsetTo;
		}

		/// <summary>  標準時間名を返す。
		/// </summary>
		public System.String GetStandardTzName()
		{
			return standardTzName;
		}

		/// <summary>  サマータイム開始時点を返す。
		/// </summary>
		public System.String GetDaylightStart()
		{
			return this.daylightStart;
		}

		/// <summary>  サマータイムの繰り返し規則を返す。
		/// </summary>
		public System.String GetDaylightRrule()
		{
			return daylightRrule;
		}

		/// <summary>  サマータイム開始前のオフセットを返す。
		/// </summary>
		public System.String GetDaylightOffsetFrom()
		{
			return this.daylightOffsetFrom;
		}

		/// <summary>  サマータイムのオフセットを返す。
		/// </summary>
		public System.String GetDaylightOffsetTo()
		{
			return daylightOffsetTo;
		}

		/// <summary>  サマータイム名を返す。
		/// </summary>
		public System.String GetDaylightTzName()
		{
			return daylightTzName;
		}

		/// <summary>  オリジナルVTIMEZONEを返す。
		/// </summary>
		public System.String GetRawSource()
		{
			return rawSource;
		}

		/// <summary>  プロパティをコピーして返す
		/// </summary>

		public System.Object Clone()
		{
			// MemberwiseClone copies each field reference, and since every field is an immutable
			// string, changing the copy through its setters never affects this instance.
			return MemberwiseClone();
		}

		/// <summary>  パラメータのオブジェクトをコピーして返す </summary>
		/// <param name="source">コピーするオブジェクトを指定します
		/// 
		/// </param>

		public static VTimeZoneData FromObject(System.Object source)
		{
			// A null source gives null, not an empty instance, unlike the null handling in
			// AreEqual.
			if (source == null)
			{
				return null;
			}

			VTimeZoneData copy = new VTimeZoneData();

			// A source of any other type is ignored and yields a freshly reset instance, with
			// version "2.0" and every other field empty.
			if (source is VTimeZoneData)
			{
				VTimeZoneData original = (VTimeZoneData) source;
				copy.tzid = original.tzid;
				copy.version = original.version;
				copy.lastModified = original.lastModified;
				copy.tzUrl = original.tzUrl;
				copy.standardStart = original.standardStart;
				copy.standardRrule = original.standardRrule;
				copy.standardOffsetFrom = original.standardOffsetFrom;
				copy.standardOffsetTo = original.standardOffsetTo;
				copy.standardTzName = original.standardTzName;
				copy.daylightStart = original.daylightStart;
				copy.daylightRrule = original.daylightRrule;
				copy.daylightOffsetFrom = original.daylightOffsetFrom;
				copy.daylightOffsetTo = original.daylightOffsetTo;
				copy.daylightTzName = original.daylightTzName;
				copy.rawSource = original.rawSource;
			}

			return copy;
		}

		/// <summary> 二つのオブジェクトを比較して差が無い場合にTRUEを返す。
		/// </summary>

		public static bool AreEqual(System.Object first, System.Object second)
		{

			// Null on either side counts as a freshly reset instance, so AreEqual(null, new
			// VTimeZoneData()) is true, while a non-null argument of another type throws
			// InvalidCastException at the cast.
			VTimeZoneData left = first == null ? new VTimeZoneData() : (VTimeZoneData) first;
			VTimeZoneData right = second == null ? new VTimeZoneData() : (VTimeZoneData) second;

			// All fifteen fields, version and rawSource included, are compared with ordinal,
			// case-sensitive string Equals, so two zones with the same properties but different
			// raw source text are unequal.
			return left.tzid.Equals(right.tzid) && left.version.Equals(right.version) && left.lastModified.Equals(right.lastModified) && left.tzUrl.Equals(right.tzUrl) && left.standardStart.Equals(right.standardStart) && left.standardRrule.Equals(right.standardRrule) && left.standardOffsetFrom.Equals(right.standardOffsetFrom) && left.standardOffsetTo.Equals(right.standardOffsetTo) && left.standardTzName.Equals(right.standardTzName) && left.daylightStart.Equals(right.daylightStart) && left.daylightRrule.Equals(right.daylightRrule) && left.daylightOffsetFrom.Equals(right.daylightOffsetFrom) && left.daylightOffsetTo.Equals(right.daylightOffsetTo) && left.daylightTzName.Equals(right.daylightTzName) && left.rawSource.Equals(right.rawSource);
		}
	}
}

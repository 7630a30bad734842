/*
 * Holds the text properties of one calendar event together with a numeric event type and an
 * enabled flag, each reached through plain setters and getters. The attributes text stays raw
 * until ParseAttributes splits it into the parallel Names and Values lists. Those lists stay null
 * until that call and are not rebuilt when SetAttributes is called later.
 */
using System;
namespace App.Messaging
{
	using System;

	internal sealed class EventRecord
	{
		/// <summary>
		/// SetEventType accepts only codes 0 to 5, and EventOnlyPublish is the upper bound of that
		/// check.
		/// </summary>
		private const int EventPrivate = 0;
		private const int EventPublicDisp = 1;
		private const int EventPrivateDisp = 2;
		private const int EventPublicHidden = 3;
		private const int EventPrivateHidden = 4;
		private const int EventOnlyPublish = 5;

		private int eventType;

		private bool enabled = true;

		private System.String uid = "";
		private System.String summary = "";
		private System.String description = "";
		private System.String location = "";
		private System.String organizer = "";
		private System.String startTime = "";
		private System.String attributes = "";
		private System.String url = "";
		private System.String timezoneId = "";

		public ObjectList Names;
		public ObjectList Values;

		public EventRecord()
		{
			eventType = 0;
			enabled = true;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		public void SetUid(System.String value)
		{
			uid = value;
		}

		public void SetSummary(System.String value)
		{
			summary = value;
		}

		public void SetDescription(System.String value)
		{
			description = value;
		}

		public void SetLocation(System.String value)
		{
			location = value;
		}

		public void SetOrganizer(System.String value)
		{
			organizer = value;
		}

		public void SetStartTime(System.String value)
		{
			startTime = value;
		}

		public void SetAttributes(System.String value)
		{
			attributes = value;
		}

		public void SetUrl(System.String value)
		{
			url = value;
		}

		public void SetTimezoneId(System.String value)
		{
			timezoneId = value;
		}

		/// <summary>  イベント種類を設定する </summary>
		/// <param name="value"> イベント種類を指定 </param>

		public void SetEventType(int value)
		{
			// A value outside 0 to 5 raises CodedException with code 222 and leaves the current
			// type unchanged.
			if (value < 0 || value > EventOnlyPublish)
			{
				throw new CodedException(222, "Invalid EventType enumeration.");
			}
			eventType = value;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		public System.String GetUid()
		{
			return uid;
		}

		public System.String GetSummary()
		{
			return summary;
		}

		public System.String GetDescription()
		{
			return description;
		}

		public System.String GetLocation()
		{
			return location;
		}

		public System.String GetOrganizer()
		{
			return organizer;
		}

		public System.String GetStartTime()
		{
			return startTime;
		}

		public System.String GetAttributes()
		{
			return attributes;
		}

		public System.String GetUrl()
		{
			return url;
		}

		public System.String GetTimezoneId()
		{
			return timezoneId;
		}

		/// <summary>  イベント種類を返す </summary>
		/// <returns> 種類</returns>

		public int GetEventType()
		{
			return eventType;
		}

		/// <summary>
		/// Names and Values are replaced by new lists on each call, and each token adds one entry
		/// to both, so index i of one list always matches index i of the other.
		/// </summary>
		public void ParseAttributes()
		{
			Names = new ObjectList();
			Values = new ObjectList();

			PathSplitter tokenizer = new PathSplitter(attributes, ",", false);
			while (tokenizer.HasMoreTokens())
			{
				System.String token = tokenizer.NextToken();
				System.Int32 position = token.IndexOf("=");
				// A token with no equals sign becomes a trimmed name with an empty value, so "
				// flag " gives ("flag", "").
				if (position == -1)
				{
					Names.Add(token.Trim());
					Values.Add("");
				}
				else
				{
					// The split is at the first equals sign found by IndexOf, so any later equals
					// signs stay in the value, and both halves are trimmed.
					Names.Add(StringUtil2.Substring(token, 0, position).Trim());
					Values.Add(StringUtil2.Substring(token, position + 1).Trim());
				}
			}
		}

		/// <summary>  オブジェクトをコピーして返す
		/// </summary>

		public System.Object Clone()
		{
			// MemberwiseClone is shallow, so the clone shares the Names and Values lists with this
			// record.
			return MemberwiseClone();
		}

	}
}

using System.Globalization;

namespace DataAccess
{
	/// <summary>
	/// The string checks of the OData engine (left out, README) that the JSON writer, the listing collector and
	/// the SSH adapters call.
	/// </summary>
	internal sealed partial class EventRouter
	{
		/// <summary>
		/// Checks whether a string is null or empty.
		/// </summary>
		internal static bool IsBlank(string value)
		{
			if (value == null)
				return true;
			return execmodel.ExistsExecutor.MeasureLength<string>(value, 'Ρ', 'Ε') <= 0;
		}

		/// <summary>
		/// Compares two strings ignoring case. Blank strings never match.
		/// </summary>
		internal static bool CompareOrdinal(string first, string second)
		{
			// Two blank strings are not equal here, even when both are null.
			if (IsBlank(first) || IsBlank(second))
				return false;
			return SharedState.ToLower<CultureInfo, string>(first, MelmeTro.core.SQLBrokerLogInfo.GetInvariantCulture(412, 392), 766, 729).Equals(second.ToLower(MelmeTro.core.SQLBrokerLogInfo.GetInvariantCulture(386, 406)));
		}
	}
}

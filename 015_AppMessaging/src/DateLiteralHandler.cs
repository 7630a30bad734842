using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// Base class for date literals.
	/// </summary>
	internal abstract class DateLiteralHandler
	{
		/// <summary>
		/// The data connection.
		/// </summary>
		protected internal IDataConnection Connection;

		/// <summary>
		/// The holder for pseudo parameter value, use during runtime.
		/// </summary>
		protected internal int DayCount;

		/// <summary>
		/// Initializes the date literal.
		/// </summary>
		/// <param name="connection">The IDataConnection interface.</param>
		protected internal DateLiteralHandler(IDataConnection connection)
		{
			// Subclasses cast this back to ConnectionBase to reach the query formatter, so it must
			// be a ConnectionBase at runtime.
			Connection = connection;
		}

		/// <summary>
		/// Gets the name of the literal.
		/// </summary>
		/// <returns>Name of the literal</returns>
		public abstract string Keyword();

		/// <summary>Converts the start of the date literal's range to a native date expression.</summary>
		/// <returns>A native representation of the date literal.</returns>
		public abstract SqlValueExpression RangeStart();

		/// <summary>Converts the end of the date literal's range to a native date expression.</summary>
		/// <returns>A native representation of the date literal.</returns>
		public abstract SqlValueExpression RangeEnd();

		/// <summary>
		/// Sets the holder for pseudo parameter value, use during runtime.
		/// </summary>
		/// <param name="size">The size of the dates to use for the literal.</param>
		protected internal void SetDayCount(int size)
		{
			// Only meaningful for the N-count literals.
			this.DayCount = size;
		}

		/// <summary>
		/// Copies the literal, so that a count set on the copy stays with one lookup.
		/// </summary>
		/// <returns>A copy of this literal.</returns>
		protected internal DateLiteralHandler Copy()
		{
			return (DateLiteralHandler)this.MemberwiseClone();
		}
	}
}

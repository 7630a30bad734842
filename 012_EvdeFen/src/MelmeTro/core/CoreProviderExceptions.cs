/*
 * Holds message templates with numbered placeholders and builds a plain Exception by filling a
 * template with given arguments.
 */
using System;

namespace MelmeTro.core {

	public partial class CoreProviderExceptions {

		public const string ERROR_READ_REGISTRY = "Error reading registry: {0}";

		public const string DSN_TOO_LONG = "The Data Source Name '{0}' is longer than {1} characters.";

		public static Exception Exception( string code, string msg, params object[] args ) {
			// String.Format throws FormatException if the template uses a placeholder index beyond
			// the supplied arguments.
			return new Exception( String.Format( msg, args ) );
		}
	}
}

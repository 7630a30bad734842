/*
 * Declares a property-only attribute taking a boolean read-only flag that it does not store.
 */
namespace App.Messaging {
	[System.AttributeUsage(System.AttributeTargets.Property)]
	class ReadOnlyAttribute : System.Attribute {
		public ReadOnlyAttribute(bool value) {}
	}
}

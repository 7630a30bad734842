/*
 * Declares a property-only attribute taking a boolean flag that it does not keep.
 */
using System;

namespace App.Messaging {
	[AttributeUsage(AttributeTargets.Property)]
	class PersistAttribute : Attribute {
		public PersistAttribute (bool value) {}
	}
}

/*
 * Declares a class-only attribute taking a Type argument that it does not keep.
 */
using System;

namespace App.Messaging {
	[AttributeUsage(AttributeTargets.Class)]
	class ProviderTypeAttribute : Attribute {
		public ProviderTypeAttribute(Type type) {}
	}
}

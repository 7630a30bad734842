/*
 * Declares a class-only attribute whose constructor takes a description string and stores nothing.
 */
using System.ComponentModel;
using System;

namespace App.Messaging {
	[AttributeUsage(AttributeTargets.Class)]
	class DescriptionAttribute : Attribute {
		public DescriptionAttribute(string description) {}
	}
}

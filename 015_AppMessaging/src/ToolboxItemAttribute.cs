/*
 * Declares a class-only attribute taking a toolbox item type name, not stored.
 */
namespace App.Messaging {
	[System.AttributeUsage(System.AttributeTargets.Class)]
	class ToolboxItemAttribute : System.Attribute {
		public ToolboxItemAttribute(string typeName) {}
	}
}

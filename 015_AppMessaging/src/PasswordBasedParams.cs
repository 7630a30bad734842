/*
 * Object identifier element type with no members of its own.
 */
namespace App.Messaging {
    internal sealed class PasswordBasedParams : ObjectIdentifierElement {
        public PasswordBasedParams(){
        }
	}
}

/*
 * Exception that OciNative.ThrowOnError raises for a specific set of ORA- messages.
 */
using System;

namespace App.Errors {
    internal sealed class OciException : System.Exception {
        public OciException(String message) : base(message) {
        }
    }
}

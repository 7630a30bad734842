/*
 * CodedException subtype whose two constructors pass a code, a message and an optional inner
 * exception straight to the base.
 */
using System;

namespace App.Messaging {
    internal sealed class CmsDecryptionException : CodedException {
        internal CmsDecryptionException(int code,string message) : base(code, message) {
        }

        internal CmsDecryptionException(Exception inner,int code,string message) : base(inner, code, message) {
        }
    }
}

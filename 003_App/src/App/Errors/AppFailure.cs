/*
 * A sealed internal exception that carries an integer code and passes its arguments straight to
 * CodedException's constructors.
 */
using App.Errors;

namespace App.Errors
{
    internal sealed class AppFailure : CodedException
    {

        internal AppFailure(int code, string message)
            : base(code, message)
        { }

        internal AppFailure(System.Exception inner, int code, string message)
            : base(inner, code, message)
        { }
    }
}

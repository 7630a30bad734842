/*
 * Exception carrying a numeric code and message, both passed unchanged to CodedException.
 */
namespace App.Errors
{
    internal sealed class TaggedMessage : CodedException
    {
        public TaggedMessage(int code, string message)
            : base(code, message)
        {
           
        }




    }
}

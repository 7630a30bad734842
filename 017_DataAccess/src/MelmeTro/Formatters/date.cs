/*
 * Declares date as a subclass of now that adds only an empty parameterless constructor.
 */
using MelmeTro.core;


namespace MelmeTro.Formatters
{
    public class date : now
    {
        public date()
        {
        }

    }
}

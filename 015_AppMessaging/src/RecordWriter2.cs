namespace App.Messaging
{
    abstract partial class RecordWriter2
    {
        /// <summary>
        /// The "repeatelementxpath" values: each element at one of these paths makes a row.
        /// </summary>
        protected internal ItemList<string> repeatPaths;

        /// <summary>
        /// The "subrepeatelement" values: paths kept out of the main element walk.
        /// </summary>
        protected internal ItemList<string> subRepeatPaths;
    }
}

namespace App.Messaging
{
    /// <summary>
    /// A JSON event handler that a JsonReader2 reports to.
    /// </summary>
    internal interface IJsonHandler2 : IJsonHandler
    {
    }
}

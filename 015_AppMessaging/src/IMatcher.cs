namespace App.Messaging
{
    /// <summary>
    /// Decides which entries of a directory a listing keeps (see CommandDetector.E).
    /// </summary>
    internal interface IMatcher
    {
        bool Matches(CommandDetector dir, string name);
    }
}

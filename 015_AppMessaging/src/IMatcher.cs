namespace App.Messaging
{
    /// <summary>
    /// Decides which entries of a directory a listing keeps (see CommandDetector.ListFiles).
    /// </summary>
    internal interface IMatcher
    {
        bool Matches(CommandDetector dir, string name);
    }
}

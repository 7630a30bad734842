namespace MelmeTro.core
{
    public interface LangDictionary {
        /// <summary>
        /// Returns a localized message.
        /// </summary>
        string GetLocalizedString( string lang, string message);  // translate a message to the language
    }
}

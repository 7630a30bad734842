/*
 * MirorelException carrying where and what failed in a validation: line and position, a subject, a
 * value, an expected operator and a detail text, each with a getter and setter. CopyFrom moves
 * those six fields from another instance.
 */
namespace App.Messaging {

    /// <summary>
    /// Control syntax element error
    /// </summary>
    internal class ValidationException : MirorelException {

    	public const string EqualsOperator = "EQUALS";

        private string charname = "";
        private string genreText = "";
        /// <summary>
        /// Starts as "EQUALS", the same text as EqualsOperator, until SetOperator replaces it.
        /// </summary>
        private string expectedFormat = "EQUALS";
        private string actualCharacters = "";

        /// <summary>
        /// -1 marks a line or position that was never set; SetCode and SetIndex store them.
        /// </summary>
        private int lineNumber = -1;
        private int linePos = -1;

        public ValidationException(string message) : base("", message) {
        }

        public ValidationException(string key, string message) : base(key, message) {
        }

        /// <summary>
        /// The cause's Message becomes this exception's message, so a null cause throws before
        /// construction.
        /// </summary>
        public ValidationException(System.Exception cause) : base("", cause.Message, cause) {
        }

        public void SetCode(int line)
        {
            lineNumber = line;
        }

        public int GetCode()
        {
            return lineNumber;
        }

        public void SetIndex(int pos)
        {
            linePos = pos;
        }

        public int GetIndex()
        {
            return linePos;
        }

        public void SetSubject(string charname)
        {
            this.charname = charname;
        }

        public string GetSubject()
        {
            return charname;
        }

        public void SetValue(string genreText)
        {
            this.genreText = genreText;
        }

        public string GetValue()
        {
            return genreText;
        }

        public void SetOperator(string format)
        {
            this.expectedFormat = format;
        }

        public string GetOperator()
        {
            return expectedFormat;
        }

        public void SetDetail(string actualCharacters)
        {
            this.actualCharacters = actualCharacters;
        }

        public string GetDetail()
        {
            return actualCharacters;
        }

        /// <summary>
        /// Message, key and cause stay those of this instance; only the six detail fields are
        /// overwritten.
        /// </summary>
        public void CopyFrom(ValidationException exception)
        {
            lineNumber = exception.GetCode();
            linePos = exception.GetIndex();
            charname = exception.GetSubject();
            genreText = exception.GetValue();
            expectedFormat = exception.GetOperator();
            actualCharacters = exception.GetDetail();
        }
    }
}

namespace App.Errors {
    /// <summary>
    /// Its only constructor passes the number and text unchanged to nOS.
    /// </summary>
    internal class NumberedLabel : nOS {
        public NumberedLabel(int number, string text) : base(number, text) { }
    }
    internal class DefaultLabel : nOS {
        /// <summary>
        /// Passes only the number 0 to nOS, with no text.
        /// </summary>
        public DefaultLabel() : base(0) { }
        public DefaultLabel(int number, string text) : base(number, text) { }
        public DefaultLabel(string text) : base(text) { }
    }
}

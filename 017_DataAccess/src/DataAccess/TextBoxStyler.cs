namespace DataAccess
{
    using System;
    using System.Windows.Forms;
    using System.Net.Sockets;
    using System.Diagnostics;

    internal sealed class TextBoxStyler
    {
        public TraceEventType EventType;
        public String Label;

        public TextBoxStyler()
        {
        }

        static TextBoxStyler()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// The border style is changed only when the two key values match; otherwise the call does
        /// nothing.
        /// </summary>
        internal static void ApplyBorderStyle<T0>(T0 textBox, BorderStyle style, char key, int keyCheck) where T0 : TextBoxBase
        {
            if (((key ^ keyCheck) - 112) == 0)
            {
                textBox.BorderStyle = style;
            }
        }
    }
}

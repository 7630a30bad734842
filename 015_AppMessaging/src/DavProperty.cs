/*
 * Represents a named property with a value, an order number, a label, a type and a summary, each
 * readable and writable through a get/set pair, plus a shallow Clone. Constructors fill any part
 * they are not given with "" or 0.
 */
namespace App.Messaging
{
    sealed internal class DavProperty : CloneableBase
    {
        /// <summary>
        /// Used as the name by the parameterless and one-argument constructors.
        /// </summary>
        private const string DefaultNamespace = "DAV:";
        private string value = "";
        private int order = 0;

        private string label = "";
        private string type = "";

        private string name = "";
        private string summary = "";

        public DavProperty()
            : this(DefaultNamespace, "", 0, "", "", "")
        {
        }

        /// <summary>
        /// The single argument becomes the value, not the name, and the name is DefaultNamespace;
        /// the two-argument form takes the name first.
        /// </summary>
        public DavProperty(string value)
            : this(DefaultNamespace, value, 0, "", "", "")
        {
        }

        public DavProperty(string name, string value)
            : this(name, value, 0, "", "", "")
        {
        }

        /// Constructor
        public DavProperty(string name, string value, int order, string label, string type, string summary)
        {
            this.name = name;
            this.value = value;
            this.order = order;
            this.label = label;
            this.type = type;
            this.summary = summary;
        }

        public string GetSummary()
        {
            return summary;
        }
        public string GetValue()
        {
            return value;
        }
        public string GetName()
        {
            return name;
        }
        public int GetOrder()
        {
            return order;
        }
        public string GetLabel()
        {
            return label;
        }
        /// <summary>
        /// Declared with new, this hides object.GetType only for calls made through a DavProperty
        /// reference; a call through an object reference still returns the runtime System.Type.
        /// </summary>
        public new string GetType()
        {
            return type;
        }
        public void SetSummary(string text)
        {
            summary = text;
        }
        public void SetValue(string text)
        {
            value = text;
        }
        public void SetName(string text)
        {
            name = text;
        }
        public void SetOrder(int number)
        {
            order = number;
        }
        public void SetLabel(string text)
        {
            label = text;
        }
        public void SetType(string text)
        {
            type = text;
        }

        public override object Clone()
        {
            // A shallow copy is enough because all fields are strings or an int, so the copy is
            // independent.
            return this.MemberwiseClone();
        }
    }
}

using System;

namespace App.Messaging
{
    /// <summary>
    /// Encryption element.
    /// </summary>
    internal sealed class EncryptedElementInfo : System.ICloneable
    {
        /// <summary>
        /// Encryption method. 0 = XML element content only is encrypted, 1 = XML element and content is encrypted.
        /// </summary>
        private int method;

        /// <summary>
        /// XPath.
        /// </summary>
        private ByteBuffer2 xPath = new ByteBuffer2();

        /// <summary>
        /// ID of the XML element.
        /// </summary>
        private ByteBuffer2 elementId = new ByteBuffer2();

        /// <summary>
        /// Type of the XML element.
        /// </summary>
        private ByteBuffer2 typeUri = new ByteBuffer2();

        /// <summary>
        /// Constructs the EncryptedElementInfo object.
        /// </summary>
        /// <param name="id">ID of the element.</param>
        /// <param name="path">XPath of the elements.</param>
        /// <param name="encryptionMethod">Encryption method. 0 = XML element content only is encrypted, 1 = XML element and content is encrypted.</param>
        public EncryptedElementInfo(string id, string path, int encryptionMethod)
        {
            this.method = encryptionMethod;
            this.xPath.SetText(path);
            this.elementId.SetText(id);
        }

        /// <summary>
        /// Constructs the EncryptedElementInfo object.
        /// </summary>
        /// <param name="id">ID of the element.</param>
        /// <param name="path">XPath of the elements.</param>
        /// <param name="encryptionMethod">Encryption method. 0 = XML element content only is encrypted, 1 = XML element and content is encrypted.</param>
        /// <param name="type">Type of the element.</param>
        public EncryptedElementInfo(string id, string path, int encryptionMethod, string type)
        {
            this.method = encryptionMethod;
            this.xPath.SetText(path);
            this.elementId.SetText(id);
            this.typeUri.SetText(type);
        }

        /// <summary>
        /// Constructs the EncryptedElementInfo object with default values.
        /// </summary>
        public EncryptedElementInfo()
        {
            this.Reset();
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        public void Reset()
        {
            this.method = 0;
            this.xPath.SetText("/");
            this.elementId.Reset();
            this.typeUri.Reset();
        }

        /// <summary>
        /// Retrieves the encryption method.
        /// </summary>
        /// <returns>Encryption method. 0 = XML element content only is encrypted, 1 = XML element and content is encrypted.</returns>
        public int GetIndex()
        {
            return this.method;
        }

        /// <summary>
        /// Retrieves the XPath of the element to be encrypted.
        /// </summary>
        /// <returns>XPath of the element.</returns>
        public string GetXPath()
        {
            return this.xPath.GetText();
        }

        /// <summary>
        /// Sets the encryption method.
        /// </summary>
        /// <param name="encryptionMethod">Encryption method. 0 = XML element content only is encrypted, 1 = XML element and content is encrypted.</param>
        public void SetIndex(int encryptionMethod)
        {
            this.method = encryptionMethod;
        }

        /// <summary>
        /// Sets the XPath of the element to be encrypted.
        /// </summary>
        /// <param name="path">XPath of the element.</param>
        public void SetXPath(string path)
        {
            this.xPath.SetText(path);
        }

        /// <summary>
        /// Retrieves the ID of the element.
        /// </summary>
        /// <returns>ID of the element.</returns>
        public string GetElementId()
        {
            return this.elementId.GetText();
        }

        /// <summary>
        /// Sets the ID of the element.
        /// </summary>
        /// <param name="id">ID of the element.</param>
        public void SetElementId(string id)
        {
            this.elementId.SetText(id);
        }

        /// <summary>
        /// Retrieves the type of the element.
        /// </summary>
        /// <returns>Type of the element.</returns>
        public string GetTypeUri()
        {
            return this.typeUri.GetText();
        }

        /// <summary>
        /// Sets the type of the element.
        /// </summary>
        /// <param name="type">Type of the element.</param>
        public void SetTypeUri(string type)
        {
            this.typeUri.SetText(type);
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <returns>Cloned object.</returns>
        public object Clone()
        {
            return new EncryptedElementInfo(this.elementId.GetText(), this.xPath.GetText(), this.method, this.typeUri.GetText());
        }
    }
}

/*
 * Represents one form-data field of a multipart body. Its content comes from a file path, a
 * caller-supplied stream or an in-memory byte array. Bytes take precedence over a stream and are
 * wrapped in a MemoryByteInputStream that this part closes when it is replaced. The value returned
 * by GetDispositionValue is kept separately in fieldName.
 */
using System;

namespace App.Messaging
{
    internal sealed class FormDataPart : MimePart
    {
        private MemoryByteInputStream byteStreamData;
        private string fieldName = "";

        public FormDataPart() : this("", "", null, null)
        {
        }

        public FormDataPart(string pName, string pFilename) : this(pName, pFilename, null, null)
        {
        }

        public FormDataPart(string pName, ByteStream pFile) : this(pName, "", pFile, null)
        {
        }

        public FormDataPart(string pName, byte[] pData) : this(pName, "", null, pData)
        {
        }

        public FormDataPart(string pName, string pFilename, ByteStream pFile, byte[] pData)
        {
            if (pFilename.Length > 0)
            {
                SetContentType(pFilename);
            }
            if (pName.Length > 0)
            {
                SetName(pName);
            }
            // A non-empty byte array wins, and the stream is used only when no bytes were
            // supplied.
            if (pData != null && pData.Length != 0)
            {
                SetBytes(pData);
            }
            else if (pFile != null)
            {
                SetBodyPart(pFile);
            }
            SetContentDisposition("form-data");
        }

        protected internal override string BuildContentTypeValue()
        {
            return "";
        }

        public string GetText()
        {
            return GetSourceText();
        }

        /// <summary>
        /// Returns null whenever bytes were set through SetBytes, because the content source is
        /// then the internal memory stream.
        /// </summary>
        public ByteStream GetBodyPart()
        {
            if (byteStreamData == null)
            {
                return GetContentSource();
            }
            return null;
        }

        /// <summary>
        /// Keeps the full path as the part's text, but the file name parameter gets only the
        /// file-name portion that FileHandle extracts from that path.
        /// </summary>
        public new void SetContentType(string pFilename)
        {
            SetText(pFilename);
            FileHandle file = new FileHandle(pFilename);
            SetFileName(file.GetFileName());
            SetContentDisposition("form-data");
        }

        public void SetBodyPart(ByteStream pFile)
        {
            SetContentSource(pFile);
        }

        public void SetBytes(byte[] pBytes)
        {
            SetBytesRange(pBytes, 0, pBytes != null ? pBytes.Length : 0);
        }

        public void SetBytesRange(byte[] pBytes, int pOffset, int pLength)
        {
            // Closing first releases any earlier memory stream, ignoring errors from Close. A null
            // array or a non-positive length then installs no new source.
            CloseBuffer();
            if (pBytes != null && pLength > 0)
            {
                byteStreamData = new MemoryByteInputStream(pBytes, pOffset, pLength);
                SetContentSource(byteStreamData);
            }
        }

        private void CloseBuffer()
        {
            if (byteStreamData != null)
            {
                try
                {
                    byteStreamData.Close();
                }
                catch (Exception)
                {
                }
                byteStreamData = null;
            }
        }

        public new string GetDispositionValue()
        {
            return fieldName;
        }

        public void SetFieldName(string pText)
        {
            if (pText == null)
            {
                fieldName = "";
                return;
            }
            fieldName = pText;
        }

        /// <summary>
        /// The shallow copy shares byteStreamData with the original, so closing it through one
        /// instance affects both.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}

/*
 * Builds a MIME part marked as an attachment from a file path, a display name, an in-memory stream
 * and an optional transfer encoding. Each non-empty argument is passed to a MimePart setter, and
 * every constructor funnels into the four-argument one. After that, SetName and SetBody keep the
 * file name parameter equal to the display name once a body stream is present.
 */
namespace App.Messaging
{
    internal sealed class AttachmentPart : MimePart
    {
        public AttachmentPart() : this("", "", null, "")
        {
        }

        public AttachmentPart(string pFileName) : this(pFileName, "", null, "")
        {
        }

        /// <summary>
        /// Arguments arrive as (name, file name) but are passed on in the target's (file name,
        /// name) order.
        /// </summary>
        public AttachmentPart(string pName, string pFileName) : this(pFileName, pName, null, "")
        {
        }

        public AttachmentPart(string pName, ByteStream pFile) : this("", pName, pFile, "")
        {
        }

        public AttachmentPart(string pName, ByteStream pFile, string pEncoding) : this("", pName, pFile, pEncoding)
        {
        }

        /// <summary>
        /// The name must be set before the body, because SetBody copies GetName() into the file
        /// name. With the order reversed, that copy would not see this name.
        /// </summary>
        public AttachmentPart(string pFileName, string pName, ByteStream pFile, string pEncoding)
        {
            if (pEncoding.Length > 0)
            {
                SetTransferEncoding(pEncoding);
            }
            if (pFileName.Length > 0)
            {
                SetFileName2(pFileName);
            }
            if (pName.Length > 0)
            {
                SetName(pName);
            }
            if (pFile != null)
            {
                SetBody(pFile);
            }
            SetContentDisposition("attachment");
        }

        public string GetContent()
        {
            return GetSourceText();
        }

        public new ByteStream GetContentTypeValue()
        {
            return GetContentSource();
        }

        /// <summary>
        /// Once a body stream exists, renaming also rewrites the file name so the two stay equal;
        /// before that point, SetBody makes the same copy.
        /// </summary>
        public override void SetName(string pName)
        {
            base.SetName(pName);
            if (GetContentTypeValue() != null)
            {
                SetFileName(pName);
            }
        }

        public void SetFileName2(string pFileName)
        {
            SetText(pFileName);
        }

        public void SetBody(ByteStream pFile)
        {
            if (pFile != null)
            {
                SetFileName(GetName());
            }
            SetContentSource(pFile);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the body stream with the
        /// original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}

/*
 * Writes the prepared response to the context's output stream. Begin writes responseState.RawBody
 * and flushes, Apply writes ERROR: followed by the exception message, and Handle and End do
 * nothing. Each write is skipped when the stream or the data is null, and an IOException is
 * rethrown as a MirorelException with the write_response code.
 */
namespace App.Messaging
{
    internal sealed class ResponseWriter : IExtendedEventTarget, IEventTarget
    {
        /// <summary>
        /// Individual records are ignored; only the raw body written in Begin reaches the stream.
        /// </summary>
        public void Handle(RequestContext context, DataRecord record)
        {
        }

        public void Begin(RequestContext context)
        {
            byte[] body = context.responseState.RawBody;
            try
            {
                if (context.OutputStream != null && body != null)
                {
                    context.OutputStream.Write(body);
                    context.OutputStream.Flush();
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new MirorelException("mirorel:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + MailException.GetMessage(ex));
            }
        }

        public void Apply(RequestContext context, MirorelException error)
        {
            try
            {
                if (context.OutputStream != null && error != null)
                {
                    context.OutputStream.Write(StringUtilities.ToBytes("ERROR:" + MailException.GetMessage(error)));
                    context.OutputStream.Flush();
                }
            }
            catch (System.IO.IOException ex)
            {
                throw new MirorelException("mirorel:write_response", "The MelmeTro Engine failed to write to the response because of the following error. " + MailException.GetMessage(ex));
            }
        }

        public void End(RequestContext context)
        {
        }
    }
}

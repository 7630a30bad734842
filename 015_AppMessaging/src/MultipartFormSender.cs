/*
 * Builds and sends a multipart/form-data upload from two lists, form fields and file parts, on top
 * of the HTTP requester base. Callers fill the lists through the add, get and count methods, then
 * start the send through StartMultipartTo or GetResponse. PerformAction marks the sender busy,
 * copies every field and file part into messageWriter and has it write the body to a temporary
 * file. It then points the upload at that file and runs the same Perform code that Post uses. The
 * busy flag, the temp file and the event routing to m_downloadTask are released or handled in
 * PerformAction's finally block and the overrides below.
 */
using System;

namespace App.Messaging
{
/// <summary>
/// Sends form variables and files as a multipart/form-data request.
/// </summary>
internal sealed class MultipartFormSender : HttpRequester2
{
	/// <summary>
	/// Code thrown by PerformAction when a second action starts while m_iFPAction is not
	/// kActionNone.
	/// </summary>
	public const int BusyErrorCode = 532;

	private const int kActionNone = 0;
	internal const int MultipartAction = 1;
	private const int kActionProcessFormQuery = 2;
	
	/// <summary>
	/// Current action code. kActionNone means idle; any other value makes PerformAction reject new
	/// actions with BusyErrorCode until its finally block resets it.
	/// </summary>
	private int m_iFPAction;

	private ObjectList m_fileVars = new ObjectList();
	private ObjectList m_formVars = new ObjectList();

	/// <summary>
	/// Set only when the constructor's target implements FormEventSink; while it is null, every
	/// event override below does nothing.
	/// </summary>
	private FormEventSink m_downloadTask;
    protected internal MultipartMessage messageWriter;

	public MultipartFormSender(object target, object sinkTask) : base(target,sinkTask) 
	{
		if(target is FormEventSink)
			m_downloadTask = (FormEventSink)target;

        // using null for target - don't want to propagate http events.
		messageWriter = new MultipartMessage(null,sinkTask);
		messageWriter.SetWriteLeadingCrlf(false);
		messageWriter.SetMaxParts(-1);
	}

	/// <summary>
	/// The message writer is disposed first, then the base; a null writer is skipped.
	/// </summary>
	public override void Dispose(bool disposing)
	{
		if(messageWriter != null)
			messageWriter.Dispose();

		base.Dispose(disposing);
	}

    /// <summary>
    /// Property hook. DontFoldHeaders is answered by messageWriter, FileVarContentTransferEncoding
    /// works on the file part at the request's index, and every other name goes to the base.
    /// </summary>
    protected internal override string GetContentText(ConfigRequest pPropData) 
    {
        if(pPropData.IsNamed("DontFoldHeaders"))
        {
		    return messageWriter.GetContentText(pPropData);
        }
        else
        if(pPropData.IsNamed("FileVarContentTransferEncoding"))
		{
			// GetFileVariable throws CodedException 202 for an index outside the file list and
			// fills a null slot with an empty part, so both branches work on a real part.
			int index = pPropData.GetIndex();
			if(pPropData.IsRead())
			{
				return GetFileVariable(index).GetDispositionValue();
			}
			else
			{
				GetFileVariable(index).SetFieldName(pPropData.GetRawValue());
			}

			// A write returns the empty string.
			return "";
		}
        return base.GetContentText(pPropData);
    }

	public void AddFileVariable(string varName, string varValue)
	{
		// The part starts with no stream and no data bytes; only its name and value are set here.
		m_fileVars.Add(new FormDataPart(varName, varValue, (ByteStream)null, (byte[])null));
	}

	public void AddFormField(string varName, string varValue)
	{
		m_formVars.Add(new FormVariable(varName, varValue));
	}

	/// <summary>
	/// Action kActionNone makes PerformAction close the socket and return without touching the busy
	/// flag.
	/// </summary>
	public void GetLevel()
	{
		StartAction(kActionNone);
	}

	/// <summary>
	/// Clears both lists and runs Perform(4) through the busy-guarded PerformAction.
	/// </summary>
	public override void Reinitialize()
	{
		StartAction(kActionProcessFormQuery);
	}

	public void GetResponse()
	{
		StartAction(MultipartAction);
	}

	/// <summary>
	/// Sets the URL first, then runs the multipart send, which ends in Perform(2), the same code
	/// Post uses after its own SetUrl.
	/// </summary>
	public void StartMultipartTo(string targetURL)
	{
		SetUrl(targetURL);
		StartAction(MultipartAction);
	}

	/// <summary>
	/// returns FormVar pointed to be index
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	public FormVariable GetFormVariable(int index)
	{
		// Validates the index and replaces a null slot with a new FormVariable, so the cast below
		// never yields null for an in-range index; for a list of 3, index 3 throws 202.
		EncodeGsm7Char(index);
		return (FormVariable)m_formVars.Get(index);
	}


	internal void EncodeGsm7Char(int index) 
	{
		if ( (index < 0) || ( index >= m_formVars.Size()) ) 
		{
			throw new CodedException(202,"Invalid FormVarIndex.");
		}
		if (m_formVars.Get(index) == null)
		{
			m_formVars.Put(new FormVariable(), index);
		}
	}

	/// <summary>
	/// Returns the live form list, not a copy, so changes made through it are what the next send
	/// uses.
	/// </summary>
	public ObjectList IsOaepEnabled()
	{
		return m_formVars;
	}


	public int FormVariableCount() 
	{
		return m_formVars.Size();
	}

	/// <summary>
	/// Used when the form query is processed, to empty the list; a negative count throws 202.
	/// </summary>
	private void SetFormVariableCount(int newCount) 
	{
		if (newCount < 0)
		{
			throw new CodedException(202,"Invalid FormVarCount.");
		}
		m_formVars.SetCount(newCount);
	}

	public void AddFormVariable(FormVariable newVar) 
	{
		m_formVars.Add(newVar);
	}

	public void RemoveFormVariable(int index) 
	{
		m_formVars.RemoveAt(index);
	}

	/// <summary>
	/// returns FileVar pointed to be index
	/// </summary>
	public FormDataPart GetFileVariable(int index)
	{
		EnsureFileVariable(index);
		return (FormDataPart)m_fileVars.Get(index);
	}


	internal void EnsureFileVariable(int index) 
	{
		if ( (index < 0) || ( index >= m_fileVars.Size()) ) 
		{
			throw new CodedException(202,"Invalid FileVarIndex.");
		}
		if (m_fileVars.Get(index) == null)
		{
			m_fileVars.Put(new FormDataPart(), index);
		}
	}

	public ObjectList GetHashAlgorithm()
	{
		return m_fileVars;
	}


	public int GetContentKeyAlias() 
	{
		return m_fileVars.Size();
	}

	/// <summary>
	/// Only grows the list, adding empty parts up to newCount; a smaller count leaves it unchanged,
	/// so PerformAction empties the file list through m_fileVars.SetCount(0) instead.
	/// </summary>
	private void SetFileVariableCount(int newCount) 
	{
		if (newCount < 0)
		{
			throw new CodedException(202,"Invalid FileVarCount.");
		}

		if (newCount > m_fileVars.Size())
		{
			for (int i = m_fileVars.Size(); i < newCount; i++)
			{
				m_fileVars.Add(new FormDataPart());
			}
		}
	}

	public void AddFileEntry(FormDataPart newVar) 
	{
		m_fileVars.Add(newVar);
	}

	public void RemoveFileVariable(int index) 
	{
		m_fileVars.RemoveAt(index);
	}

	/// <summary>
	/// Returns the current action code; kActionNone means no action is running.
	/// </summary>
	public int GetTimeout2() 
	{
		return this.m_iFPAction;
	}

	public void StartAction(int newVal) 
	{
		PerformAction(newVal);
	}

	/// <summary>
	/// Each verb override sets the URL and calls Perform with its own code: 1 for Get, 3 for Head,
	/// 2 for Post and 6 for Delete.
	/// </summary>
	public override void Get(string url)
	{
		SetUrl(url);
		Perform(1);
	}

	public override void Head(string url)
	{
		SetUrl(url);
		Perform(3);
	}

	public override void Post(string url)
	{
		SetUrl(url);
		Perform(2);
	}

	public override void Delete(string url)
	{
		SetUrl(url);
		Perform(6);
	}

	/// <summary>
	/// Runs one action with the busy flag held. kActionNone only closes the socket. Other codes
	/// claim m_iFPAction under the lock, do the work, and release it in the finally block, even on
	/// an exception or on the early return of the form-query case. Codes with no case still claim
	/// and release the flag and do nothing else.
	/// </summary>
	private void PerformAction(int iAction)
	{
		if(iAction == kActionNone) 
		{
			CloseSocketOverride();
			return;
		}

		lock(a)
		{
			if (this.m_iFPAction != kActionNone)
			{
				// The check and the claim below sit in one locked block, so of two concurrent
				// callers only one starts; the other gets BusyErrorCode.
				throw new CodedException(BusyErrorCode,"Busy performing current action.");
			}
		
			ResetTransfer();
			this.m_iFPAction = iAction;
		}
		
		FileHandle tempFile = null;
		try
		{
			switch(iAction)
			{
			// Processing the form query clears the form list and the file list.
			case kActionProcessFormQuery:
				SetFormVariableCount(0);
				m_fileVars.SetCount(0);
				Perform(4);
				return;
			case MultipartAction:
			{
				// The writer runs action 5 before its parts list is read and filled.
				messageWriter.RunAction(5);
				int nFormVars = FormVariableCount();
				int nFileVars = GetContentKeyAlias();
				ObjectList nvPairs = messageWriter.GetParts();
				
				for(int i = 0; i < nFormVars; i++)
				{
					FormVariable formVar = GetFormVariable(i);
					// Each field's text is turned into bytes in this requester's charset and sent
					// with encoding index 0 and no transfer encoding.
					formVar.SetData(StringUtil2.GetBytes(formVar.u(), this.GetCharset()));
					if (formVar.O())
						formVar.SetContentId("");
					
					formVar.SetEncodingIndex(0);
					formVar.SetTransferEncoding("");

					nvPairs.Add(formVar);
					
				}
				for (int i = 0; i < nFileVars; i++)
				{
					FormDataPart fileVar = GetFileVariable(i);
					// A file part with no content type is sent as application/octet-stream. A part
					// with an empty disposition value gets encoding index 4; otherwise its
					// disposition value becomes the transfer encoding.
					if (fileVar.GetContentType().Length == 0)
						((MimePart)fileVar).SetContentType("application/octet-stream");
					if (fileVar.GetDispositionValue().Length == 0)
					{
						fileVar.SetEncodingIndex(4);
						fileVar.SetTransferEncoding("");
					}
					else
						fileVar.SetTransferEncoding(fileVar.GetDispositionValue());
					nvPairs.Add(fileVar);
				}
				// With no fields and no files, no temp file is made and no multipart content type
				// is set; Perform(2) still runs.
				if(nFileVars + nFormVars > 0)
				{
					tempFile = FileHandle.CreateTempFile("ipw","tmp"); 
					
					messageWriter.SetPartBytes(StringUtil2.GetLatin1Bytes(tempFile.GetAbsolutePath()));
					messageWriter.RunAction(3);
					// The boundary is quoted: a boundary abc gives multipart/form-data;
					// boundary="abc".
					SetContentType("multipart/form-data; boundary=\"" + messageWriter.GetBoundary() + "\""); 
					((TransferConnection)this).SetSourceFilePath(tempFile.GetAbsolutePath());
				}
				Perform(2);
				break;
			}
				
			default:
				break;
			}
		}
		finally
		{
			// The temp file is removed only after Perform(2) has returned. A failed delete is
			// passed to y with code 304 instead of being thrown.
			if (tempFile != null)
			{
				try
				{
					tempFile.Delete();
				}
				catch(System.Exception)
				{
					y(new CodedException(304,"Could not delete temporary file \"" + tempFile.GetFileName() + "\"."));
				}
			}
			
			lock(a)
			{
				try
				{
					if(o != null) 
					{					
						if(o.GetCode() == 201) 
						{
							try
							{
								A(false, false);
							}
							catch (CodedException)
							{
							}
						}

						((AuthenticatorSettings)this).y();
					}
				}
				finally
				{
					// The inner finally resets the busy flag even if the steps above it throw, so
					// a failed send does not leave the sender busy.
					this.m_iFPAction = kActionNone;
					Oa();
				}
			}


		}
	}

	public override void OnBound(int code, string text)
	{
		if (m_downloadTask != null)
			m_downloadTask.XD(code, text);
	}

	public override void OnDeliverSm(string source, int code, string text, string extra)
	{
		if (m_downloadTask != null)
			m_downloadTask.mI(source, code, text);
	}

	public override void NotifyRedirect(string location, bool[] flags)
	{
		if (m_downloadTask != null)
			m_downloadTask.Xm(location, flags);
	}

	public override void OnDisconnected(int code, string text)
	{
		// The base handler runs before the sink is told.
		base.OnDisconnected(code, text);
		if (m_downloadTask != null)
			m_downloadTask.Xn(code, text);
	}

	public override void OnStatus(int code, string text)
	{
		if (m_downloadTask != null)
			m_downloadTask.XC(code, text);
	}

	public override void NotifyHeader(string name, string value)
	{
		// Headers and cookies reach the sink only while o is null.
		if (m_downloadTask != null && o == null)
			m_downloadTask.XI(name, value);
	}

	public override void NotifyCookie(string name, string value, string expires, string domain, string path, bool secure)
	{
		if (m_downloadTask != null && o == null)
			m_downloadTask.RX(name, value, expires, domain, path, secure);
	}

	/// <summary>
	/// Direction 0 is reported to the sink as a single percentage: 0 at each step, the tracker's
	/// percent per chunk and 100 when finished. Other directions get their own step, chunk and
	/// finish calls.
	/// </summary>
	public override void OnProgressStep(int direction)
	{
		if (m_downloadTask != null)
		{
			if (direction == 0)
			{
				m_downloadTask.fK(0);
				return;
			}
			m_downloadTask.fo(direction);
		}
	}

	public override void OnChunk(int direction, long bytesSoFar, byte[] chunk)
	{
		if (m_downloadTask != null)
		{
			int percent = progressTrackers[direction].j(bytesSoFar);
			if (direction == 0)
			{
				m_downloadTask.fK(percent);
				return;
			}
			m_downloadTask.DV(direction, bytesSoFar, percent, chunk);
		}
	}

	public override void OnFinished(int direction)
	{
		if (m_downloadTask != null)
		{
			if (direction == 0)
			{
				m_downloadTask.fK(100);
				return;
			}
			m_downloadTask.fe(direction);
		}
	}

	public override void NotifyDebug(int level, string message, string source)
	{
		if (m_downloadTask != null)
			m_downloadTask.mm(level, message, source);
	}

	public override void NotifyResponseStatus(string version, int statusCode, string description)
	{
		if (m_downloadTask != null)
			m_downloadTask.mT(version, statusCode, description);
	}
}


}

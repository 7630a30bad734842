/*
 * Receives the still-encoded body of one MIME part and buffers it in 65536-byte blocks. On each
 * flush it sends the raw bytes to an optional copy stream, and sends the base64-decoded,
 * quoted-printable-decoded or unchanged bytes to a target chosen in the constructor. The
 * constructor parses the part's headers and works out a file name and extension. It then picks the
 * target (a caller stream, a newly created unique file, or an in-memory buffer) and reports the
 * name to the settings callback, deleting the new file if that callback throws. Callers write with
 * WriteByte or Write and must call Close to push the last partial block; only after that does
 * GetDecodedBody hold the in-memory bytes.
 */
using System;
using System.IO;
namespace App.Messaging
{
internal sealed class AttachmentWriteStream:ByteStream
{
    private ByteStream copyStream;
    private ByteStream target;
    /// <summary>
    /// Raw, still-encoded bytes wait here until 65536 of them have arrived or Flush is called;
    /// count is how many slots are filled.
    /// </summary>
    private byte[] buffer=new byte[65536];
    private int count=0;
    private string contentType="";
    private string savedPath="";
    private string fileName="";
    /// <summary>
    /// Stays empty unless the target was the in-memory buffer; Close copies that buffer's bytes in.
    /// </summary>
    private byte[] body=new byte[0];
    public AttachmentWriteStream(string directory,string headers,bool decodeQuotedPrintable,ByteStream copy,ByteStream output,CmsSettings settings):this(directory,headers,decodeQuotedPrintable,copy,output,settings,(string)null)
    {
    }
    public AttachmentWriteStream(string directory,string headers,bool decodeQuotedPrintable,ByteStream copy,ByteStream output,CmsSettings settings,string outerHeaders):this(directory,headers,decodeQuotedPrintable,copy,output,settings,outerHeaders,0)
    {
    }
    /// <summary>
    /// fileNameSource picks the fallbacks used when Content-Disposition has no filename. 2 adds
    /// this part's Content-Type, 1 adds the outer headers, and -1 adds both, with Content-Type
    /// tried first. 0 adds none and is the value the shorter overloads pass.
    /// </summary>
    public AttachmentWriteStream(string directory,string headers,bool decodeQuotedPrintable,ByteStream copy,ByteStream output,CmsSettings settings,string outerHeaders,int fileNameSource):base()
    {
        copyStream=copy;
        ObjectList headerList=new ObjectList();
        HeaderParser.ParseInto(headerList,headers);
        // Base64 is decoded whatever decodeQuotedPrintable says, and quoted-printable only when
        // that flag is set. Any other encoding leaves both decoders null, so bytes pass through
        // unchanged.
        string encoding=SmimeProcessor.HashHeader(headerList,"Content-Transfer-Encoding").ToLower();
        if(encoding.Equals("base64"))
        {
            base64Decoder=new Base64Decoder();
        }
        else if(decodeQuotedPrintable&&encoding.Equals("quoted-printable"))
        {
            quotedPrintableDecoder=new QuotedPrintableDecoder();
        }
        // Lowercased once here, so the extension tests below and GetContentType both see the
        // lowercased value.
        contentType=SmimeProcessor.HashHeader(headerList,"Content-Type").ToLower();
        bool noFileName=false;
        bool renamed=false;
        bool duplicate=false;
        string name=this.GetFilenameParam(SmimeProcessor.HashHeader(headerList,"Content-Disposition"));
        noFileName=StringUtil2.IsNullOrEmpty(name);
        if(noFileName)
        {
            if(fileNameSource==2||fileNameSource==-1)
            {
                // Errors while reading fallback parameters are swallowed, and the part simply
                // stays unnamed.
                try
                {
                    name=this.GetFilenameParam(SmimeProcessor.HashHeader(headerList,"Content-Type"));
                    if(StringUtil2.IsNullOrEmpty(name))
                    {
                        name=this.GetHeaderParam(SmimeProcessor.HashHeader(headerList,"Content-Type"),"name");
                    }
                    noFileName=StringUtil2.IsNullOrEmpty(name);
                }
                catch(Exception)
                {
                }
            }
        }
        string extension;
        string basePath;
        // Outer headers are consulted only when this part's own headers produced no name.
        if(noFileName&&!StringUtil2.IsNullOrEmpty(outerHeaders))
        {
            if(fileNameSource==1||fileNameSource==-1)
            {
                try
                {
                    ObjectList outerList=new ObjectList();
                    HeaderParser.ParseInto(outerList,outerHeaders);
                    name=this.GetFilenameParam(SmimeProcessor.HashHeader(outerList,"Content-Disposition"));
                    if(StringUtil2.IsNullOrEmpty(name))
                    {
                        name=this.GetHeaderParam(SmimeProcessor.HashHeader(outerList,"Content-Type"),"name");
                    }
                    noFileName=StringUtil2.IsNullOrEmpty(name);
                }
                catch(Exception)
                {
                }
            }
        }
        // renamed is set only for a name that was found and then changed by sanitizing, e.g.
        // "C:\in\a:b.edi" becomes "ab.edi".
        string originalName=name;
        name=this.SanitizeFileName(name);
        if(!noFileName)
        {
            renamed=!originalName.Equals(name);
        }
        if(directory.Length>0)
        {
            FileHandle folder=new FileHandle(directory);
            folder.MakeDirectories();
        }
        extension="";
        basePath="";
        // Substrings are tested in this order, so a type containing both x12 and xml gets .x12,
        // and anything unmatched gets .edi. This default survives only when no file name was
        // found.
        if(this.contentType.IndexOf("x12")>-1)
        {
            extension=".x12";
        }
        else if(this.contentType.IndexOf("edifact")>-1)
        {
            extension=".edifact";
        }
        else if(this.contentType.IndexOf("xml")>-1)
        {
            extension=".xml";
        }
        else
        {
            extension=".edi";
        }
        if(name!=null&&!name.Equals(""))
        {
            int dot=0;
            // The split is at the first dot, so "invoice.v2.xml" gives base "invoice" and
            // extension ".v2.xml". A name without a dot gets no extension at all, dropping the
            // content-type default.
            if((dot=name.IndexOf("."))!=-1)
            {
                basePath=Path.Combine(directory,StringUtil2.Substring(name,0,dot));
                extension=StringUtil2.Substring(name,dot);
            }
            else
            {
                basePath=Path.Combine(directory,name);
                extension="";
            }
        }
        else
        {
            basePath=Path.Combine(directory,CommandEncoder.j(""));
        }
        this.fileName=name;
        // A certificate-exchange part never reaches a file or a caller stream and triggers no
        // callback. Clearing directory, output and settings routes it to the in-memory buffer, and
        // GetFileName then returns empty.
        if(this.contentType.ToLower().IndexOf("application/ediint-cert-exchange+xml")>-1)
        {
            this.fileName="";
            directory="";
            settings=null;
            output=null;
        }
        // Target priority is the caller's stream first, then a new file in the directory, then
        // memory.
        if(output!=null)
        {
            target=output;
        }
        else if(!directory.Equals(""))
        {
            try
            {
                // GetUniquePath has already created the file. duplicate records whether a
                // -duplicate-n suffix was needed to find a free name.
                savedPath=GetUniquePath(basePath,extension);
                target=new FileOutputStream(savedPath);
                duplicate=!savedPath.Equals(basePath+extension);
            }
            catch(Exception ex)
            {
                // Any failure while creating the file surfaces as CodedException 304 carrying the
                // underlying message.
                throw new CodedException(304,CodedException.GetMessage(ex));
            }
        }
        else
        {
            target=new MemoryOutputStream();
        }
        try
        {
            // The callback runs only after the target exists, so it can be told about duplicate.
            // If it throws a CodedException, the target is closed and the file created above is
            // deleted before rethrowing, leaving no empty file behind.
            if(settings!=null&&settings is jmq)
            {
                ((jmq)settings).R(this.fileName,contentType,noFileName,renamed,duplicate);
            }
        }
        catch(CodedException ex)
        {
            try
            {
                target.Close();
            }
            catch(IOException)
            {
            }
            try
            {
                if(!StringUtil2.IsNullOrEmpty(savedPath))
                {
                    FileHandle file=new FileHandle(savedPath);
                    if(file.Exists())
                    {
                        file.Delete();
                    }
                }
            }
            catch(Exception)
            {
            }
            throw ex;
        }
    }
    public override void WriteByte(int value)
    {
        // A full buffer is flushed before the byte is stored, so count never exceeds
        // buffer.Length.
        if(count>=buffer.Length)
        {
            FlushBuffer();
        }
        buffer[count++]=(byte)value;
    }
    public override void WriteBytes(byte[] data)
    {
        this.Write(data,0,data.Length);
    }
    public override void Write(byte[] data,int offset,int length)
    {
        int written=0;
        while(written<length)
        {
            if(count>=buffer.Length)
            {
                FlushBuffer();
            }
            // Each pass copies as much as still fits. For example, 100000 bytes into an empty
            // buffer go as 65536, which are flushed at the start of the next pass, and then 34464.
            int chunk=System.Math.Min(buffer.Length-count,length-written);
            ArrayUtil.Copy(data,offset,buffer,count,chunk);
            count+=chunk;
            offset+=chunk;
            written+=chunk;
        }
    }
    private void FlushBuffer()
    {
        // The copy stream receives the bytes exactly as written, before any decoding.
        if(copyStream!=null)
        {
            copyStream.Write(buffer,0,count);
        }
        // Each block is passed to the decoder as a separate call. The quoted-printable decoder
        // keeps a cut-off escape in its carry until the next block.
        if(base64Decoder!=null)
        {
            target.WriteBytes(base64Decoder.Decode(buffer,0,count));
        }
        else if(quotedPrintableDecoder!=null)
        {
            target.WriteBytes(quotedPrintableDecoder.Decode(buffer,0,count));
        }
        else
        {
            target.Write(buffer,0,count);
        }
        count=0;
    }
    public override void Flush()
    {
        // Decodes and writes whatever is buffered, even a partial block, before flushing both
        // downstream streams.
        FlushBuffer();
        if(copyStream!=null)
        {
            copyStream.Flush();
        }
        target.Flush();
    }
    public override void Close()
    {
        // Flush errors are ignored here so that both streams still get closed.
        try
        {
            Flush();
        }
        catch(Exception)
        {
        }
        // The memory buffer's contents are captured before the target is closed.
        if(target is MemoryOutputStream)
        {
            body=((MemoryOutputStream)target).ToArray();
        }
        if(copyStream!=null)
        {
            copyStream.Close();
        }
        target.Close();
    }
    private Base64Decoder base64Decoder;
    private QuotedPrintableDecoder quotedPrintableDecoder;
    public byte[] GetDecodedBody()
    {
        return this.body;
    }
    public string GetContentType()
    {
        return this.contentType;
    }
    public string GetFileName()
    {
        return this.fileName;
    }
    public string GetSavedPath()
    {
        return this.savedPath;
    }
    /// <summary>
    /// Both Content-Disposition and Content-Type carry the name as a parameter after the header's
    /// main value.
    /// </summary>
    private string GetFilenameParam(string header)
    {
        return this.GetHeaderParam(header,"filename");
    }
    private string GetHeaderParam(string header,string parameter)
    {
        // Only the text after the first ';' is parsed as parameters, and only when that ';' is
        // past index 0. A header with no ';' is parsed whole.
        int separator=header.IndexOf(";");
        if(separator>0)
        {
            header=StringUtil2.Substring(header,separator+1);
        }
        return ContentTypeParam.FindValue(ContentTypeParam.ParseList(header),parameter);
    }
    /// <summary>
    /// Reserves a path by actually creating the file. It tries name+extension first, then
    /// name-duplicate-1 up to -1000; e.g. with out/po.edi already present it returns
    /// out/po-duplicate-1.edi.
    /// </summary>
    private string GetUniquePath(string name,string extension)
    {
        string path=name+extension;
        FileHandle file=new FileHandle(path);
        if(!file.Exists()&&file.CreateNewFile())
        {
            return path;
        }
        for(int n=1;n<=1000;n++)
        {
            path=name+"-duplicate-"+n+extension;
            file=new FileHandle(path);
            if(!file.Exists()&&file.CreateNewFile())
            {
                break;
            }
        }
        return path;
    }
    /// <summary>
    /// Drops everything up to the last '/' or '\', then deletes the characters ? &lt; &gt; : * |
    /// and ". For example, "../x/a*b.edi" becomes "ab.edi".
    /// </summary>
    private string SanitizeFileName(string name)
    {
        ByteBuffer2 text=new ByteBuffer2();
        text.SetText(name);
        int backslash=text.LastIndexOf('\\');
        int slash=text.LastIndexOf('/');
        int last=backslash>slash?backslash:slash;
        if(last>=0)
        {
            text.RemoveHead(last+1);
        }
        text.Replace("?","");
        text.Replace("<","");
        text.Replace(">","");
        text.Replace(":","");
        text.Replace("*","");
        text.Replace("|","");
        text.Replace("\"","");
        return text.GetText();
    }
}
}

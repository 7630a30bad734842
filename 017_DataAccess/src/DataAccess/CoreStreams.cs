/*
 * Stream types on a shared CoreStream base, backed by memory or by a file. Each type's static
 * constructor calls QueryNormalizer2.RegisterResourceResolver before its first use. The
 * file-backed types catch any exception raised while opening and rethrow it as an IOException,
 * keeping the original as the inner exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using System.Text;
using System.IO;
using System.Windows.Forms;
using MelmeTro.core.j2cs;


namespace  DataAccess {
  
 /// <summary>
 /// The parameterless constructor wraps a new, growable MemoryStream. ResetContent calls
 /// PrepareStream and then sets the length to zero, so earlier content is discarded. ToByteArray
 /// casts the result of GetBytes, so a non-array result throws InvalidCastException.
 /// </summary>
 internal sealed class TruncatingStream : CoreStream{static TruncatingStream(){QueryNormalizer2.RegisterResourceResolver();}public TruncatingStream():base(new MemoryStream()){}public TruncatingStream(int capacity):base(capacity){}public long GetLength(){long length=ExceptionHelper.GetStreamLength<Stream>(base.BaseStream,'˒', 'ʳ');return length;}public byte[]ToByteArray(){object bytes=this.GetBytes();return (byte[])bytes;}public void ResetContent(){AesCipher3.CbcDecryptor.PrepareStream<Stream>(base.BaseStream,0, 758, 'ʷ');base.BaseStream.SetLength(0);}}
 /// <summary>
 /// MemoryStream over a caller's array has a fixed size, and writes land in that array.
 /// </summary>
 internal sealed class MemoryBufferStream : CoreStream{static MemoryBufferStream(){QueryNormalizer2.RegisterResourceResolver();} internal MemoryBufferStream(byte[] buffer):base(new MemoryStream(buffer)){}internal MemoryBufferStream(byte[] buffer,int offset,int count):base(new MemoryStream(buffer,offset,count)){}}
 /// <summary>
 /// Opens an existing file read-only, sharing it only with other readers.
 /// </summary>
 internal sealed class FileReadStream : CoreStream{static FileReadStream(){QueryNormalizer2.RegisterResourceResolver();}internal FileReadStream(JavaFile file):this(file.GetPath()){}internal FileReadStream(string path){try{base.BaseStream=JavaFile.Open(path,FileMode.Open,FileAccess.Read,FileShare.Read);}catch(Exception ex){throw new IOException(prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex,'Ʋ',443),ex);}}[StructLayout(LayoutKind.Auto)]internal struct FileHandleInfo{internal CipherEngine Handle;}}
 /// <summary>
 /// When append is false the mode is Create, which truncates an existing file. The share mode
 /// defaults to None.
 /// </summary>
 internal sealed class FileWriteStream : CoreStream{static FileWriteStream(){QueryNormalizer2.RegisterResourceResolver();}internal FileWriteStream(JavaFile file):this(file.GetAbsolutePath(),false){}internal FileWriteStream(string path):this(path,false){}internal FileWriteStream(string path,bool append):this(path,append,FileShare.None){}internal FileWriteStream(string path,bool append,FileShare share){try{base.BaseStream=JavaFile.Open(path,append? FileMode.Append:FileMode.Create,FileAccess.Write,share);}catch(Exception ex){throw new IOException(prirolor.FileMakerDataAccess.GetExceptionMessage<Exception>(ex,'Ě',275),ex);}}}
}

/*
 * Streams a CMS CompressedData structure around zlib-compressed content without holding the whole
 * result in memory. The constructor encodes the structure with an empty constructed OCTET STRING
 * and splits that encoding into a header and a trailer. Fill then walks a state machine that
 * serves, in order, the header and the compressed prefix text, if there is any. Next come the
 * compressed source, read in 65536-byte chunks and each wrapped as a DER OCTET STRING, and last
 * the trailer. After the trailer the buffer length becomes -1, which both read methods treat as
 * the end of the stream.
 */
using System;
namespace App.Messaging
{
internal sealed class CompressedDataStream:ByteStream
{
    private const int StateHeader=0;
    private const int StatePrefix=1;
    private const int StateBody=2;
    private const int StateTrailer=3;
    private const int StateDone=4;
    private ByteStream source;
    private byte[] buffer=new byte[0];
    private int length=0;
    private int position=0;
    private string prefix="";
    private byte[] header;
    private byte[] trailer;
    private int state=StateHeader;
    private ZlibCompressor compressor;
    internal CompressedDataStream(ByteStream source,string prefix):base()
    {
        this.source=source;
        this.prefix=prefix;
        Asn1CompressedContent compressed=new Asn1CompressedContent();
        // The OIDs are the zlib compression algorithm, the data content type for the inner
        // content, and the compressed-data content type for the outer wrapper.
        compressed.a.AlgorithmOid.Value="1.2.840.113549.1.9.16.3.8";
        compressed.a.Parameters.r(false);
        compressed.ebg.ExplicitContent.g=new ConstructedOctetString();
        compressed.ebg.ContentType.Value="1.2.840.113549.1.7.1";
        EncapsulatedContent content=new EncapsulatedContent();
        content.ExplicitContent.g=compressed;
        content.ContentType.Value="1.2.840.113549.1.9.16.1.9";
        EncodedBytes encoded=content.y();
        header=StringUtil2.CopyRange(encoded.A,0,encoded.p);
        trailer=StringUtil2.CopyRange(encoded.A,encoded.p,encoded.A.Length-encoded.p);
        this.compressor=new ZlibCompressor();
    }
    public override int ReadByte()
    {
        // Loops because a Fill can yield zero bytes, for example a body chunk that compresses to
        // nothing; in that case it simply fills again.
        while(position>=length)
        {
            this.Fill();
            if(length<0)
                return -1;
        }
        return buffer[position++];
    }
    public override int Read(byte[] data)
    {
        return this.Read(data,0,data.Length);
    }
    public override int Read(byte[] data,int offset,int count)
    {
        int read=0;
        while(read<count)
        {
            if(position>=length)
            {
                this.Fill();
            }
            // Length -1 ends the copy. A zero-length Fill makes chunk 0, and the loop fills again.
            if(length<0)
                break;
            int chunk=System.Math.Min(count-read,length-position);
            ArrayUtil.Copy(buffer,position,data,offset+read,chunk);
            read+=chunk;
            position+=chunk;
        }
        return read;
    }
    public override int Available()
    {
        // Adds the unread buffered compressed bytes to the source's own Available count.
        int available=length-position+source.Available();
        if(available<=0)
            return 0;
        return available;
    }
    public override void Close()
    {
        this.source.Close();
    }
    private void Fill()
    {
        position=0;
        length=0;
        byte[] compressed;
        switch(state)
        {
            case StateHeader:
                this.buffer=StringUtil2.CloneBytes(header);
                this.length=this.buffer.Length;
                // With an empty prefix the prefix state is skipped entirely.
                if(prefix.Length>0)
                {
                    state=StatePrefix;
                }
                else
                {
                    state=StateBody;
                }
                break;

            case StatePrefix:
                state=StateBody;
                // The prefix string's Latin-1 bytes go through the same compressor before any
                // source data does.
                compressed=this.compressor.CompressAll(StringUtil2.GetLatin1Bytes(prefix));
                if(compressed.Length!=0)
                {
                    // Six spare bytes cover the longest header WriteOctetStringHeader writes: the
                    // tag, the length-of-length byte and up to four length bytes.
                    this.buffer=new byte[compressed.Length+6];
                    int prefixHeaderLength=CompressedDataStream.WriteOctetStringHeader(buffer,compressed.Length);
                    ArrayUtil.Copy(compressed,0,buffer,prefixHeaderLength,compressed.Length);
                    length=compressed.Length+prefixHeaderLength;
                }
                break;

            case StateBody:
                byte[] chunk=new byte[65536];
                int read=source.Read(chunk);
                // A read of zero or less ends the body. The output of Finish becomes the last body
                // chunk, and the trailer comes next.
                if(read>0)
                {
                    compressed=this.compressor.CompressRange(chunk,0,read);
                }
                else
                {
                    compressed=this.compressor.Finish();
                    state=StateTrailer;
                }
                // Empty compressor output leaves length at 0, so no OCTET STRING is emitted for
                // this round.
                if(compressed.Length!=0)
                {
                    this.buffer=new byte[compressed.Length+6];
                    int bodyHeaderLength=CompressedDataStream.WriteOctetStringHeader(buffer,compressed.Length);
                    ArrayUtil.Copy(compressed,0,buffer,bodyHeaderLength,compressed.Length);
                    length=compressed.Length+bodyHeaderLength;
                }
                break;

            case StateTrailer:
                this.buffer=StringUtil2.CloneBytes(trailer);
                length=buffer.Length;
                state=StateDone;
                break;

            case StateDone:
                this.buffer=new byte[0];
                // End of stream is signalled by -1 rather than 0, because 0 only means "fill
                // again".
                length=-1;
                break;

            default:
                break;
        }
    }
    /// <summary>
    /// Writes DER tag 4 and a definite length, returning the header size. Lengths under 128 take
    /// one byte. For 300, the highest nonzero byte gives lengthBytes 2, so it writes 04 82 01 2C
    /// and returns 4.
    /// </summary>
    private static int WriteOctetStringHeader(byte[] target,int contentLength)
    {
        int index=0;
        target[index++]=4;
        if(contentLength<128)
        {
            target[index++]=(byte)contentLength;
        }
        else
        {
            int lengthBytes=0;
            for(int l=0;l<4;l++)
            {
                if(contentLength>>8*l!=0)
                {
                    lengthBytes=l+1;
                }
            }
            target[index++]=(byte)(lengthBytes|128);
            for(int n=lengthBytes;n>0;n--)
            {
                target[index++]=(byte)((int)((uint)contentLength>>(8*n-8))&255);
            }
        }
        return index;
    }
}
}

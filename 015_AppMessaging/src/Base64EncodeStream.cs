/*
 * Produces the base64 text of a source stream on demand. Each Fill reads up to 196608 source bytes
 * and encodes every complete 3-byte group into the output buffer, inserting a line break after
 * every 76 output characters. Bytes that do not complete a group are carried to the next Fill.
 * Padding is written only when the carried and newly read bytes together total fewer than three.
 * Read and ReadByte serve bytes from the output buffer and refill it whenever it runs empty.
 */
using System.IO;
namespace App.Messaging
{
internal sealed class Base64EncodeStream:ByteStream
{
    private static char[] alphabet;
    static Base64EncodeStream()
    {
        alphabet="ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".ToCharArray();
    }
    /// <summary>
    /// Sized for a full Fill: 196608 input bytes make 65536 groups, which are 262144 characters,
    /// plus two line-break bytes for every 19 groups.
    /// </summary>
    private byte[] output=new byte[327680];
    private int position=0;
    private int length=0;
    private int lineLength=0;
    private byte[] remainder=new byte[0];
    private ByteStream source;
    public Base64EncodeStream(ByteStream source):base()
    {
        this.source=source;
    }
    public override int Read(byte[] buffer,int offset,int count)
    {
        int value=0;
        value=this.ReadByte();
        // Returns -1 only when no byte is available at the start. An IOException after the first
        // byte ends the read early and returns the count so far.
        if(value==-1)
            return -1;
        buffer[offset]=(byte)value;
        int read=1;
        try
        {
            for(;read<count;read++)
            {
                value=this.ReadByte();
                if(value==-1)
                    break;
                buffer[offset+read]=(byte)value;
            }
        }
        catch(IOException)
        {
        }
        return read;
    }
    public override int Read(byte[] buffer)
    {
        return this.Read(buffer,0,buffer.Length);
    }
    public override int ReadByte()
    {
        // A Fill that produces no output means the source is exhausted.
        if(position>=length)
        {
            this.Fill();
            if(length==0)
                return -1;
        }
        return output[position++];
    }
    public override void Close()
    {
        this.source.Close();
    }
    private void Fill()
    {
        byte[] input=new byte[196608];
        // Carried bytes are placed ahead of the new data so that 3-byte groups continue across
        // source reads.
        ArrayUtil.Copy(remainder,0,input,0,remainder.Length);
        int read=this.source.Read(input,remainder.Length,input.Length-remainder.Length);
        // A negative read count from the source is treated as zero.
        int total=(read<0?0:read)+remainder.Length;
        position=0;
        length=0;
        int groups=total/3;
        remainder=new byte[total%3];
        ArrayUtil.Copy(input,total-remainder.Length,remainder,0,remainder.Length);
        for(int n=0;n<groups;n++)
        {
            int start=n*3;
            output[length++]=(byte)alphabet[input[start]>>2&63];
            output[length++]=(byte)alphabet[(input[start]<<4&48)+(input[start+1]>>4&15)];
            output[length++]=(byte)alphabet[(input[start+1]<<2&60)+(input[start+2]>>6&3)];
            output[length++]=(byte)alphabet[input[start+2]&63];
            lineLength+=4;
            // Every 19 groups make 76 characters, at which point a line break is added.
            if(lineLength==76)
            {
                this.AppendLineBreak();
            }
        }
        // Padding example: a final "ab" encodes as "YWI=", and a lone "a" encodes as "YQ==".
        if(total<3&&remainder.Length!=0)
        {
            if(remainder.Length==1)
            {
                output[length++]=(byte)alphabet[remainder[0]>>2&63];
                output[length++]=(byte)alphabet[remainder[0]<<4&48];
                output[length++]=(byte)61;
                output[length++]=(byte)61;
            }
            else if(remainder.Length==2)
            {
                output[length++]=(byte)alphabet[remainder[0]>>2&63];
                output[length++]=(byte)alphabet[(remainder[0]<<4&48)+(remainder[1]>>4&15)];
                output[length++]=(byte)alphabet[remainder[1]<<2&60];
                output[length++]=(byte)61;
            }
            this.remainder=new byte[0];
            this.lineLength+=4;
            if(lineLength==76)
            {
                this.AppendLineBreak();
            }
        }
    }
    /// <summary>
    /// Appends two bytes taken from AuthenticatorSettings and restarts the 76-character line count.
    /// </summary>
    private void AppendLineBreak()
    {
        output[length++]=AuthenticatorSettings.CarriageReturn[0];
        output[length++]=AuthenticatorSettings.l[0];
        lineLength=0;
    }
}
}

/*
 * Decodes quoted-printable bytes one block at a time, keeping state only in carry. Each call
 * prepends the bytes left over from the previous call and copies ordinary bytes through. An '='
 * plus two hex digits becomes one byte, an '=' followed by CRLF is dropped as a soft line break,
 * and any other escape throws CodedException 1. An escape cut off by the end of the block stops
 * decoding at its '=', and everything from there on is saved in carry.
 */
namespace App.Messaging
{
internal sealed class QuotedPrintableDecoder
{
    internal byte[] carry=new byte[0];
    public QuotedPrintableDecoder()
    {
    }
    public byte[] Decode(byte[] data,int offset,int count)
    {
        byte[] single=new byte[1];
        byte[] input=new byte[carry.Length+count];
        ArrayUtil.Copy(this.carry,0,input,0,carry.Length);
        ArrayUtil.Copy(data,offset,input,carry.Length,count);
        ByteBuffer4 output=new ByteBuffer4();
        int current;
        int position=0;
        byte[] hex=new byte[2];
        while(position<input.Length)
        {
            int next=position;
            current=input[next++];
            // Byte 61 is '='. Each break inside this branch leaves position on that '=', so the
            // whole escape is carried to the next call.
            if(current==61)
            {
                if(next>=input.Length)
                    break;
                int first=input[next++];
                // A doubled '=' must be followed by CR LF; the byte after that is then taken as
                // the first hex digit.
                if(first==61)
                {
                    if(next+2>=input.Length)
                        break;
                    if(input[next++]!=13||input[next++]!=10)
                        throw new CodedException(1,"Protocol error.");
                    first=input[next++];
                }
                hex[0]=(byte)first;
                if(next>=input.Length)
                    break;
                hex[1]=input[next++];
                // The pair CR LF after '=' is a soft line break and emits nothing.
                if(hex[0]==13&&hex[1]==10)
                {
                    position=next;
                    continue;
                }
                if((hex[0]>=48&&hex[0]<=57||(hex[0]>=65&&hex[0]<=70||hex[0]>=97&&hex[0]<=102))
                    &&(hex[1]>=48&&hex[1]<=57||(hex[1]>=65&&hex[1]<=70||hex[1]>=97&&hex[1]<=102)))
                {
                    // Digit values come from subtracting 48 for 0-9, 55 for A-F and 87 for a-f;
                    // e.g. "=3D" gives 3<<4 | 13 = 61.
                    int value=(byte)(hex[0]-(hex[0]>96?87:hex[0]>64?55:48)<<4&240);
                    value|=(byte)(hex[1]-(hex[1]>96?87:hex[1]>64?55:48)&15);
                    single[0]=(byte)(value&255);
                    output.AppendRange(single,0,1);
                }
                else
                {
                    throw new CodedException(1,"Protocol error.");
                }
            }
            else
            {
                output.AppendInt(current);
            }
            position=next;
        }
        // Whatever was not consumed, normally an unfinished escape, is kept for the next Decode
        // call.
        carry=StringUtil2.CopyRange(input,position,input.Length-position);
        return output.ToArray();
    }
}
}

using System;
using System.Collections;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
   internal sealed partial class ConfigTables
   {
      /// <summary>
      /// Scans each entry and keeps only those whose left-hand name matches the encoded constant;
      /// the rest are skipped. Empty input gives an empty factory.
      /// </summary>
      public static BufferedCodecFactory ReadRecords(ByteItemWriter items)
      {
         BufferedCodecFactory result = new BufferedCodecFactory();
         int index = 0;
         while (index < items.Count())
         {
            PatternFilter2 element = (PatternFilter2) items.GetItem(index);
            string name = (string) element.Left.Text;
            // Only the first item of the right-hand side is read; any further items are ignored.
            if (SmpSessionTable.KeysEqual<string, string>(name, nsoftware.IPWorks.ECertMgr.DecodeString(15, 5, 675223762), 'ė', 'Ź'))
            {
               BufferReader first = (BufferReader) element.Right.GetItem(0);
               ByteBuffer4 sequence = new ByteBuffer4(first.Payload);
               int position = 0;
               // The end of the sequence is found only by GetChild throwing, so any exception, not
               // just running past the last item, ends the loop silently.
               while (true)
               {
                  ByteBuffer4 entry;
                  try
                  {
                     entry = sequence.GetChild(position) as ByteBuffer4;
                  }
                  catch (System.Exception)
                  {
                     break;
                  }
                  // Each entry is a pair: item 0 is the name, item 1 the value bytes.
                  string key = entry.GetText(0) as string;
                  ByteBuffer4 value = entry.GetChild(1) as ByteBuffer4;
                  FrameCodec codec = new FrameCodec();
                  codec.Reader.Text = key;
                  codec.Tracker.Payload = value.Content;
                  // Every codec built here starts with the visible flag off.
                  codec.Inner.IsVisible = false;
                  result.Add(codec);
                  position++;
               }
            }
            index++;
         }
         return result;
      }
      
      /// <summary>
      /// Copies each codec into a JavaVector as an EncodedValue, keeping input order.
      /// </summary>
      public static MelmeTro.core.j2cs.JavaVector ToJavaVector(BufferedCodecFactory codecs)
      {
         MelmeTro.core.j2cs.JavaVector result = new MelmeTro.core.j2cs.JavaVector();
         int index = 0;
         while (index < codecs.Count())
         {
            FrameCodec codec = (FrameCodec) codecs.GetItem(index);
            // The third argument is true only when IsVisible2 holds and the first payload byte is
            // nonzero.
            MelmeTro.core.ValueResultSet.AddElement<object, System.Collections.ArrayList>(result, new EncodedValue(codec.Reader.Text, codec.Tracker.Payload, codec.Inner.IsVisible2() && codec.Inner.Payload[0] != 0), 696, 649);
            index++;
         }

         return result;
      }
      
      
   }
}

/*
 * Extends JsonReader, passing the handler on as IJsonHandler, and adds WriteAndFlush, which writes
 * a line then flushes.
 */
namespace App.Messaging { 
internal class JsonReader2 : JsonReader {

    public JsonReader2() : this((IJsonHandler2)null) { }


    public JsonReader2(IJsonHandler2 parms) : base((IJsonHandler)parms) { }


    public void WriteAndFlush(string nextLine) {
        base.Write(nextLine);
        Flush();
    }


}
} 

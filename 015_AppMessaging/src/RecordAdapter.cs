/*
 * RecordAdapterBase subclass passing an optional RecordSettings, cast to MessageSource, to its
 * base.
 */
namespace App.Messaging { 
internal class RecordAdapter : RecordAdapterBase {
 
        public RecordAdapter() : this((RecordSettings)null) { }


        public RecordAdapter(RecordSettings parms) : base((MessageSource)parms) { }

}

} 

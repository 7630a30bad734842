/*
 * EventAdapterBase subclass passing an optional EventSettings, cast to MessageSinkBase, to its
 * base constructor.
 */
namespace App.Messaging { 
    internal class EventAdapter : EventAdapterBase {

        public EventAdapter() : this((EventSettings)null) { }


        public EventAdapter(EventSettings cfg) : base((MessageSinkBase)cfg) { }

    }

} 

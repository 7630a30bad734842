/*
 * Thin BindingAdapterBase subclass; its optional BindingSettings is cast to BindingSource for the
 * base.
 */
namespace App.Messaging { 
    internal class BindingAdapter : BindingAdapterBase {

        public BindingAdapter() : this((BindingSettings)null) { }


        public BindingAdapter(BindingSettings parms) : base((BindingSource)parms) { }


    }

} 

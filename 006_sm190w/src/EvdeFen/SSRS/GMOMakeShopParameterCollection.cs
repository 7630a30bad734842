using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.ReportingServices.DataProcessing;

namespace EvdeFen.SSRS {
	#region GMOMakeShopParameter collection

    // A class which contains a collection of parameters.
    internal class GMOMakeShopParameterCollection : IDataParameterCollection, IEnumerable {

        // A collection with all the parameters we will pass to our native .NET data provider
        private List<GMOMakeShopParameter> list = new List<GMOMakeShopParameter>();

        // Converts all the parameters received in a provider collection
        // into this parameter collection.
        public GMOMakeShopParameterCollection(sm190w.tRB collection) {
            // Order of the provider collection is kept, so indexes match the source.
            foreach (sm190w.tRP parameter in collection) {
                list.Add(new GMOMakeShopParameter(parameter));
            }
        }

        // Creates an empty collection.
        public GMOMakeShopParameterCollection() {}

        // Adds the parameter to our list and returns its index.
        public System.Int32 Add(IDataParameter parameter) {
            // Only the name and value are copied into a new parameter, so later changes to the
            // caller's parameter object are not seen here.
            list.Add(new GMOMakeShopParameter(parameter.ParameterName, parameter.Value));

            // The returned index is valid only because the new parameter was appended last; an
            // empty list gives 0 after this add.
            return list.Count - 1;
        }

        // We use the list enumerator in order to return ours.
        public IEnumerator GetEnumerator() {
            return (IEnumerator)list.GetEnumerator();
        }
    }

	#endregion
}

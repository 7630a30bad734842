/*
 * Posts an order status change and reports whether the reply carried response_code 200. Process
 * requires ordersaccesscode and builds the form fields shopid, token, cmd, status and ordernum,
 * plus result and deliveryid when given. It encodes them with FilterValueFormatter.q, stores
 * requesttype, postData and url in the settings record, and runs GP with this object as the
 * response callback. HandleResponse writes Success as True or False and then calls Ub.
 */
namespace App.ConnectionSettings {
    internal class OrderStatusChangeOperation : IRequestHandler, IProcessingContext {
        
        private IRecord settings;
        
        private IRequestMessage request;
        
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
        
        public void Process(IRequestMessage a) {
            this.request = a;
            this.settings = a.UD();
            StringHelper.Ha(a.UG(), this.settings, false);
            ApiConfiguration.Initialize();
            string s = "https://www.makeshop.jp/api/" + ApiConfiguration.operationEndpoints.j("orderstatuschange");
            string access = this.settings.UJ("ordersaccesscode");
            // When bw reports true for the access code, the required-property error is raised
            // before any field is built.
            if (StringHelper.bw(access)) {
                throw ErrorFactory.BuildError("500", "{0} connection property is required.", new string[] {
                            StringHelper.bI("ordersaccesscode")});
            }
            KeyValueMap<string, QueryFilterCondition> rw = new KeyValueMap<string, QueryFilterCondition>();
            rw.p("shopid", new QueryFilterCondition("shopid", this.settings.UJ("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            rw.p("token", new QueryFilterCondition("token", access, EvdeFen.Sql.ComparisonType.EQUAL, null));
            rw.p("cmd", new QueryFilterCondition("cmd", this.settings.UJ("cmd"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            // The status field is always sent as "0" and is never taken from the settings.
            rw.p("status", new QueryFilterCondition("OrderStatus", "0", EvdeFen.Sql.ComparisonType.EQUAL, null));
            rw.p("ordernum", new QueryFilterCondition("OrderNumber", this.settings.UJ("OrderNumber"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            // CancelReason and DeliveryId are optional: each is added to the form only when bw
            // reports false for its value.
            if ((StringHelper.bw(this.settings.UJ("CancelReason")) == false)) {
                rw.p("result", new QueryFilterCondition("CancelReason", this.settings.UJ("CancelReason"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            if ((StringHelper.bw(this.settings.UJ("DeliveryId")) == false)) {
                rw.p("deliveryid", new QueryFilterCondition("DeliveryId", this.settings.UJ("DeliveryId"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            }
            string p = FilterValueFormatter.q(rw);
            ResponseParsingExecutor executor = new ResponseParsingExecutor();
            // Unlike the member confirm operation, no callingoperation key is stored before the
            // call.
            this.settings.De("requesttype", "post");
            this.settings.De("postData", p);
            this.settings.De("url", s);
            // An ApiException from GP is caught, so Process returns without rethrowing it.
            try {
                a.GP(executor, this.settings, this);
            }
            catch (ApiException) {
            }
        }
        
        public void HandleResponse(IRecord a) {
            // Reads response_code, not statuscode, from the request's Uo record; only a match with
            // "200" under tH gives True.
            if (StringHelper.tH(this.request.Uo().UJ("response_code"), "200")) {
                this.request.eQ("Success", "True");
            }
            else {
                this.request.eQ("Success", "False");
            }
            this.request.Ub();
        }
    }
}

/*
 * Sends one POST to the member authentication confirm endpoint and reports a Success value.
 * Process copies UG into the settings record through Ha, builds the URL from the API base and the
 * operationEndpoints entry, and requires memberauthenticationcode. It encodes shop id, token,
 * member id and password as a form body with FilterValueFormatter.q, then hands the settings to GP
 * with this object as the callback. HandleResponse checks the statuscode found through the
 * request's Uo record.
 */
namespace App.ConnectionSettings {
    internal class MemberAuthConfirmOperation : IRequestHandler, IProcessingContext {
        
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
            string s = "https://www.makeshop.jp/api/" + ApiConfiguration.operationEndpoints.j("memberauthenticationconfirm");
            string access = this.settings.UJ("memberauthenticationcode");
            // When bw reports true for the code, the "connection property is required" error is
            // thrown, naming the memberauthenticationcode property through bI.
            if (StringHelper.bw(access)) {
                throw ErrorFactory.BuildError("500", "{0} connection property is required.", new string[] {
                            StringHelper.bI("memberauthenticationcode")});
            }
            // The map keys (shop_id, token, member_id, password) are distinct from the condition
            // names (shopid, token, MemberId, MemberPassword). FilterValueFormatter.q receives the
            // whole map.
            KeyValueMap<string, QueryFilterCondition> rw = new KeyValueMap<string, QueryFilterCondition>();
            rw.p("shop_id", new QueryFilterCondition("shopid", this.settings.UJ("shopid"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            rw.p("token", new QueryFilterCondition("token", access, EvdeFen.Sql.ComparisonType.EQUAL, null));
            rw.p("member_id", new QueryFilterCondition("MemberId", this.settings.UJ("MemberId"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            rw.p("password", new QueryFilterCondition("MemberPassword", this.settings.UJ("MemberPassword"), EvdeFen.Sql.ComparisonType.EQUAL, null));
            string p = FilterValueFormatter.q(rw);
            ResponseParsingExecutor executor = new ResponseParsingExecutor();
            this.settings.De("callingoperation", "memberauthenticationconfirm");
            this.settings.De("requesttype", "post");
            this.settings.De("postData", p);
            this.settings.De("url", s);
            // An ApiException raised by GP is caught here, so it does not leave Process.
            try {
                a.GP(executor, this.settings, this);
            }
            catch (ApiException) {
            }
        }
        
        public void HandleResponse(IRecord a) {
            // Only a statuscode that tH matches to "200" writes True; any other value writes
            // False. Ub is called in both cases.
            if (StringHelper.tH(this.request.Uo().UJ("statuscode"), "200")) {
                this.request.eQ("Success", "True");
            }
            else {
                this.request.eQ("Success", "False");
            }
            this.request.Ub();
        }
    }
}

/*
 * Checks the connection with a member search: BuildRequest switches to POST and sets T to
 * result_data. It targets J plus the membersaccesscode endpoint and posts shop_id, auth_code and
 * process=search.
 */
namespace App.ConnectionSettings  {
    internal class TestConnectionOperation : SimpleRequestBase {
        
        public override void BuildRequest() {
            this.cnc = "post";
            this.T = "result_data";
            this.N = (this.J + ApiConfiguration.accessCodeEndpoints.j("membersaccesscode"));
            this.C.De("callingoperation", "testconnection");
            this.C.De("postdata", ((("shop_id=" + this.C.UJ("shopid")) 
                            + ("&auth_code=" + (this.C.UJ("membersaccesscode") + "&process=search")))));
        }
    }
}

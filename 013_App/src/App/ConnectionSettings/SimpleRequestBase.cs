/*
 * Runs one request without the per-row handler: cnb.eK receives f and C but not this object.
 * PrepareRequest sets "get" and "/" after sC. ExecuteRequest lets BuildRequest change those values
 * before they are copied into C.
 */
namespace App.ConnectionSettings  {
    internal abstract class SimpleRequestBase : FilterValueFormatter, IRequestHandler {
        
        public abstract void BuildRequest();
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.ExecuteRequest();
        }
        
        public virtual void PrepareRequest(IRequestMessage a) {
            this.sC(a);
            this.T = "/";
            this.cnc = "get";
        }
        
        public virtual void ExecuteRequest() {
            this.BuildRequest();
            this.C.De("repeatelementxpath", this.T);
            this.C.De("requesttype", this.cnc);
            this.C.De("url", this.N);
            this.cnb.eK(this.f, this.C);
        }
        
        /// <summary>
        /// Returns an empty string, where the other handlers return null.
        /// </summary>
        public string GetDefaultName() {
            string nameTable = "";
            return nameTable;
        }
    }
}

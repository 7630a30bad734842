/*
 * Fixes the call order for subclasses: Process runs PrepareRequest (sC, then "get" and "/"), then
 * ExecutePage, which by default only calls LoadPageState, then FinishRequest. No request is sent
 * here; the overrides of LoadPageState, HandleRow and FinishRequest decide the work.
 */
namespace App.ConnectionSettings  {
    internal abstract class TwoStepRequestBase : FilterValueFormatter, IRequestHandler, IProcessingContext, siP {
        
        public abstract void LoadPageState();
        
        public abstract void HandleRow(IRecord a);
        
        public abstract void FinishRequest();
        
        public virtual void Process(IRequestMessage a) {
            this.PrepareRequest(a);
            this.ExecutePage();
            this.FinishRequest();
        }
        
        public virtual void PrepareRequest(IRequestMessage a) {
            base.sC(a);
            this.cnc = "get";
            this.T = "/";
        }
        
        public virtual void ExecutePage() {
            this.LoadPageState();
        }
        
        public string GetDefaultName() {
            string nameTable = null;
            return nameTable;
        }
    }
}

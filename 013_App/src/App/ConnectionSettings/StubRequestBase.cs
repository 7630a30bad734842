/*
 * Process runs sC and then RunStub, which passes a new Hw and C to cnb.eU. It finishes with
 * SqlHelper.y, given the request, an empty map, a fresh object and true.
 */
namespace App.ConnectionSettings  {
    internal abstract class StubRequestBase : FilterValueFormatter, IRequestHandler {
        
        public virtual void Process(IRequestMessage a) {
            this.sC(a);
            this.RunStub();
            SqlHelper.y(a, new KeyValueMap<string, ManagedResource>(), new object(), true);
        }
        
        public override void OnNoOp() {
        }
        
        public virtual void RunStub() {
            this.cnb.eU(new Hw(), this.C);
        }
        
        public string GetDefaultName() {
            string nameTable = "";
            return nameTable;
        }
    }
}

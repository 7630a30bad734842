/*
 * Completes UpdateRequestBase's path without a SELECT: LoadData sets T to result_data and takes N
 * from cnd, and AddRow collects rows in cne.
 */
namespace App.ConnectionSettings  {
    internal class UpdateResultHandler : UpdateRequestBase {
        
        public override void LoadData() {
            this.T = "result_data";
            this.cnd.E();
            this.N = this.cnd.I();
            this.d(this.cnd.q());
        }
        
        public override void AddRow(IRecord a) {
            this.cne.Add(a);
        }
    }
}

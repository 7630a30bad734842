/*
 * Fills PageRequestBase's non-insert path: LoadData sets T to "/result_data/" and takes N from
 * cnd, and AddRow keeps each row in cne.
 */
namespace App.ConnectionSettings  {
    internal class ResultPageLoader : PageRequestBase {
        
        public override void LoadData() {
            this.T = "/result_data/";
            this.cnd.E();
            this.N = this.cnd.I();
            this.d(this.cnd.q());
        }
        
        public override void AddRow(IRecord a) {
            this.cne.Add(a);
        }
    }
}

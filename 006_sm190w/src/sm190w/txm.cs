/*
 * Forwards dp's arguments to the static dL method, passing null as its fourth argument and i2
 * last.
 */
using Microsoft.ReportingServices.Interfaces;
using Microsoft.ReportingServices.QueryDesigners;
using System.Data.Common;
using System.Windows.Forms;

namespace sm190w
{
    internal partial class txm
    {
        private static void dp(sm190w.txm.zm zmVar, txm.Fb fb, txm.Fb fb2, int i, int i2)
        {
            sm190w.txm.dL(zmVar, fb, fb2, null, i2);
        }
    }
}

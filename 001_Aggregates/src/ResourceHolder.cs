using System.Web;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Data.Common;
using System.Data.SqlTypes;
using Microsoft.Win32;
using System.Security.Principal;
using Microsoft.VisualBasic;

namespace Aggregates
{
    /// <summary>
    /// Holds one ReleasableResource; ReleaseResource releases it and clears the field so the same
    /// instance is not released twice.
    /// </summary>
    internal class ResourceHolder : ResourceBase
    {

        //Method
        public void ReleaseResource()

        {

            //Method
            Resource?.cR();
            // Cleared after the release call, so a later ReleaseResource call does nothing.
            Resource = null;

        }


        public ReleasableResource Resource = null;


    }
}

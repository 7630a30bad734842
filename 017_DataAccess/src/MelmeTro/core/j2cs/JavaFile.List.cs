using System.Collections;

namespace MelmeTro.core.j2cs
{
    public partial class JavaFile
    {
        /// <summary>
        /// The names the validator accepts, or null when this is not a readable directory.
        /// </summary>
        internal string[] List(DataAccess.IJavaFileValidator validator)
        {
            string[] names = List();
            if (names == null)
            {
                return null;
            }
            ArrayList accepted = new ArrayList();
            foreach (string name in names)
            {
                if (validator.IsValidFile(this, name))
                {
                    accepted.Add(name);
                }
            }
            return (string[])accepted.ToArray(typeof(string));
        }
    }
}

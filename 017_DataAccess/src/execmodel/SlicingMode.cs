/*
 * Records which slicing restriction applies and, only for RestrictedIn, a maximum in-list size of
 * at least 1. None and Ultimate keep the size at -1. Callers read the mode through the boolean
 * queries rather than the enum.
 */
namespace execmodel
{
    public class SlicingMode
    {
        private SlicingMode.Restriction restriction;
        private int maxInListSize;

        public SlicingMode(SlicingMode.Restriction slicingType, int maxInListSize)
        {
            bool flag;
            // -1 is the value GetMaxInListSize returns for None and Ultimate.
            this.maxInListSize = -1;
            this.restriction = SlicingMode.Restriction.None;
            if ((flag = slicingType == SlicingMode.Restriction.RestrictedIn))
            {
                this.maxInListSize = maxInListSize;
                // A non-positive limit is raised to 1, so 0 or -5 becomes 1 while 7 stays 7.
                if ((flag = (this.maxInListSize <= 0)))
                {
                    this.maxInListSize = 1;
                }
            }
            this.restriction = slicingType;
        }

        /// <summary>
        /// True for both RestrictedIn and Ultimate.
        /// </summary>
        public bool IsActive()
        {
            return (this.restriction != SlicingMode.Restriction.None);
        }

        public bool IsRestricted()
        {
            return (this.restriction == SlicingMode.Restriction.RestrictedIn);
        }

        public bool IsUltimate()
        {
            return this.restriction == SlicingMode.Restriction.Ultimate;
        }

        public int GetMaxInListSize()
        {
            return maxInListSize;
        }

        public enum Restriction
        {
            None,
            RestrictedIn,
            Ultimate
        }

    }
}

/*
 * Groups boolean settings into five small sealed classes of public fields; initialized fields
 * start true, the rest start false, and no class has methods or shared state.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace Aggregates
{
    internal sealed class DisplayFlags {
        public bool IsVisible = true;
        public bool IsEnabled = true;
        public bool IsLocked;
    }
    internal sealed class StatusFlags {
        public bool IsActive = true;
        public bool IsSelected = true;
        public bool IsExpanded = true;
    }
    internal sealed class ToggleFlags {
        public bool ShowHeader = true;

        public bool ShowFooter = true;

        /// <summary>
        /// With no initializer, ShowBorder starts false, so borders stay off unless set.
        /// </summary>
        public bool ShowBorder;
    }
    internal sealed class VisibilityFlags {
        public bool IsOpen = true;

        public bool IsReadOnly = true;
    }
    internal sealed class OptionFlags {
        public bool IsRequired = true;

        public bool AllowEmpty = true;

        public bool IsDirty;
    }
}

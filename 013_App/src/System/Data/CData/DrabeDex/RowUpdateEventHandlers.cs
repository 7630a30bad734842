/*
 * Declares delegate signatures for handlers of row-updating and row-updated events, with typed
 * arguments.
 */
using System.Data.CData.DrabeDex;
using System.Data.Common;

namespace System.Data.CData.DrabeDex
{
    public delegate void RowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);
    public delegate void RowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);
}

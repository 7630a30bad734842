/*
 * Declares internal delegate signatures for template row-updating and row-updated event handlers,
 * usable only within this assembly, unlike the public row-update delegates.
 */
using System.Data.CData.DrabeDex;
using EvdeFen.Sql;
using nsoftware.Sys.Internal.Public;
using System.Data.Common;

namespace System.Data.CData.DrabeDex
{
    internal delegate void TemplateRowUpdatedEventHandler(object sender, TemplateRowUpdatedEventArgs e);
    internal delegate void TemplateRowUpdatingEventHandler(object sender, TemplateRowUpdatingEventArgs e);
}

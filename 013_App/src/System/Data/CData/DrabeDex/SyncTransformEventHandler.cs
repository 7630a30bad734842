/*
 * Declares the handler signature for sync-transform events, which receive a sender and
 * TransformEventArgs.
 */
using System.Data.CData.DrabeDex;
using EvdeFen.Sql;
using nsoftware.Sys.Internal.Public;
using System.Data.Common;

namespace System.Data.CData.DrabeDex
{
    public delegate void SyncTransformEventHandler(object sender, TransformEventArgs e);
}

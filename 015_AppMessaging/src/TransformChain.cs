/*
 * Chains transform listeners in a fixed order, dst first and then src, behind a single listener.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed partial class TransformChain : ITransformListener
	{
      private ItemList<ITransformListener> stages;

      public TransformChain(ITransformListener dst, ITransformListener src)
      {
        this.stages = new ItemList<ITransformListener>();
        this.stages.Add(dst);
        this.stages.Add(src);
      }

      public void OnStart(TransformEventArgs args)
      {
        if (this.stages == null) {
          return;
        }
        // Each stage gets fresh args holding the columns produced so far. For example, if stage 0
        // sets new columns and stage 1 sets none, the caller receives stage 0's columns.
        ColumnInfo[] resultInfo = null;
        TransformEventArgs pbEventArgs = new TransformEventArgs(args.Query, args.Columns);
        
        using (ItemEnumerator2<ITransformListener> transformIterator = this.stages.Iterator()) {
          while (transformIterator.MoveNext())
          {
            transformIterator.Current.OnStart(pbEventArgs);
            if (pbEventArgs.TransformedColumns != null) {
              resultInfo = pbEventArgs.TransformedColumns;
              pbEventArgs = new TransformEventArgs(args.Query, resultInfo);
            } else {
              pbEventArgs = new TransformEventArgs(args.Query, pbEventArgs.Columns);
            }
          }
        }
        // Stays null when no stage rewrote the columns, which tells the caller to keep the
        // original ones.
        args.TransformedColumns = resultInfo;
      }

      public void OnEnd(TransformEventArgs args)
      {
        if (this.stages == null) {
          return;
        }
        if (this.stages.Size() > 0) {
          // Only the first stage receives the per-row event, and it receives it through OnEnd.
          this.stages.Get(0).OnEnd(args);
        }
      }
    }
}

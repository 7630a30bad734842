/*
 * Chains two ITransformEvents handlers. Schema events pass through them in order, with each
 * handler seeing the columns produced by the one before it. Row events go to the first handler
 * only.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System.Runtime.CompilerServices;
namespace DataAccess
{
	internal sealed class TransformEventDispatcher : ITransformEvents
	{
		private JavaArrayList<ITransformEvents> handlers;
		public TransformEventDispatcher(ITransformEvents first, ITransformEvents second)
		{
			handlers = new JavaArrayList<ITransformEvents>();
			handlers.Add(first);
			handlers.Add(second);
		}

		public void FireTransformSchema(TransformEventArgs args)
		{
			if (handlers == null)
			{
				return;
			}
			ColumnInfo[] transformed = null;
			// A fresh args object for each handler keeps one handler's TransformedColumns from
			// reaching the next one. A handler that sets none passes its input columns on
			// unchanged.
			TransformEventArgs current = new TransformEventArgs(args.Query, args.Columns);
			foreach (ITransformEvents handler in handlers)
			{
				handler.FireTransformSchema(current);
				if (current.TransformedColumns == null)
				{
					current = new TransformEventArgs(args.Query, current.Columns);
				}
				else
				{
					transformed = current.TransformedColumns;
					current = new TransformEventArgs(args.Query, transformed);
				}
			}
			// If no handler produced columns, this stays null, which TransformedResultSet treats
			// as keeping the source metadata.
			args.TransformedColumns = transformed;
		}

		public void FireTransformRows(TransformEventArgs args)
		{
			if (handlers == null || handlers.Size() <= 0)
			{
				return;
			}
			handlers.Get(0).FireTransformRows(args);
		}

		static TransformEventDispatcher()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}

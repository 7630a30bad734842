/*
 * Three sealed FlattenEntity subclasses tag the base with the Object, Array or Group kind, and
 * each Clone builds a blank instance through its private constructor and fills it with CopyFrom.
 * WrapperEntity can stand for a repeated array: when its stored count is zero or more, it reports
 * that count and makes each child on demand from one template entity.
 */
using System;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class SimpleEntity : FlattenEntity
	{
		protected internal SimpleEntity(object avoid) : base(avoid, FlattenEntity.FlattenKind.Object) {}
		private SimpleEntity() { }

		public override FlattenEntity Clone()
		{
			object t = new SimpleEntity();
			
			(t as SimpleEntity).CopyFrom(this);
			
			return t as FlattenEntity;
		}
	}

	internal sealed class WrapperEntity : FlattenEntity
	{
		NodeListWriter.FlattenHolder operand = new NodeListWriter.FlattenHolder();

		protected internal WrapperEntity(object avoid, FlattenEntity data, int hashcode) : base(avoid, FlattenEntity.FlattenKind.Array)
		{
			operand.Entity = (FlattenEntity)data;
			// The hashcode argument becomes the child count; a value of -1 or below makes
			// GetChildCount and GetChild use the base children instead.
			_childCount = hashcode;
		}
		private WrapperEntity() { }

		public override int GetChildCount()
		{
			int count = 0;
			
			if (_childCount > -1)
				count = _childCount;
			else
				count = base.GetChildCount();
			
			return count;
		}

		public override FlattenEntity GetChild(int index)
		{
			object getChild = null;
			FlattenEntity child = null;

			if (_childCount > -1)
			{
				// Each call clones the template afresh and sets _identify to the index, so
				// GetChild(3) returns a new copy tagged 3.
				getChild = operand.Entity.Clone();
				(getChild as FlattenEntity)._identify = index;
				child = getChild as FlattenEntity;
			}
			else
			{
				child = base.GetChild(index);
			}

			return (FlattenEntity)child;
		}

		public override FlattenEntity Clone()
		{
			FlattenEntity t = new WrapperEntity();
			
			((object)t as WrapperEntity).CopyFrom(this);
			
			((t as FlattenEntity))._childCount = this._childCount;
			
			// The clone's holder is given the same template entity reference; the template is not
			// cloned here.
			object tmp = operand.Entity;
			((WrapperEntity)t).operand.Entity = tmp as FlattenEntity;

			return (FlattenEntity)t;
		}
	}

	internal sealed class GroupEntity : FlattenEntity
	{
		protected internal GroupEntity(object avoid, FlattenEntity path) : base(avoid, FlattenEntity.FlattenKind.Group)
		{
			// The path entity is added as a child when the group is built.
			AddChild(path);
		}
		private GroupEntity() { }

		public override FlattenEntity Clone()
		{
			object t = new GroupEntity();
			
			(t as GroupEntity).CopyFrom(this);
			
			return t as FlattenEntity;
		}
	}
}

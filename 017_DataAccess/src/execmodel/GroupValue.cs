/*
 * Holds a row's active flag and parent group key in one GroupState; the key is set only at
 * construction, and the flag can only be cleared afterwards.
 */
using DataAccess;
using System;
namespace execmodel
{
    public class GroupValue : BaseRow, IGroupValue
    {
        private KeyEnvelope.GroupState state = new KeyEnvelope.GroupState();
        
        public GroupValue(System.Int32 id, System.Boolean isActive, IGroupKey parentKey) : base(id)
        {
            GroupValue c = this;
            System.Boolean a = isActive;
            c.state.IsActive = a;
            GroupValue d = this;
            IValue b = parentKey;
            // A null parentKey is stored as null.
            d.state.Key = b as IGroupKey;
        }
        
        public System.Boolean IsActive()
        {
            System.Boolean a = this.state.IsActive;
            System.Boolean c = a;
            return c;
        }
        
        public void SetInactive()
        {
            GroupValue b = this;
            System.Boolean a = false;
            b.state.IsActive = a;
        }
        
        public IGroupKey ParentKey()
        {
            ISortedKey a;
            a = this.state.Key;
            // The field is typed ISortedKey, so the cast yields null if anything else was stored.
            return a as IGroupKey;
        }
    }
}

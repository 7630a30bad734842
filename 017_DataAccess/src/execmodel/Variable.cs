using System;
using System.Collections.Generic;
using EvdeFen.Sql;
using System.Collections;
using System.Data;

namespace execmodel {
	//I know "IPlugOperand" is used a lot. Any operator that use a Variable instead of IPlugOperand (which occures in
	//the planTree) will call GetOperator() -> use the current IPlugOperand's "method" (AdjustExecutionOffset, SourceTable, etc)
	//-> then call SetOperator() -> the scope/ExecOperator that uses the Variable replace its planner items accordingly.
	public class Variable : ScopeOperator<IPlugOperand>, IComparable<Variable> {
		public const int UnknownType = int.MinValue;
		private const int TmpHashCode = -1;
		public static VariableComparator VarComparator = new VariableComparator();
		//the only thing below thats not in IPlugOperand essentially.
		private int dataType = UnknownType;
		private int HashCode = TmpHashCode;
		
		
		public Variable(IPlugOperand target) : base(target) {}
		public bool InitDataType(MetaDataHandler metaDataHandler) { 
			// After the first success the stored type is reused. A missing metadata entry returns
			// false and leaves the type unknown.
			if(dataType == UnknownType) { 
				IPlugOperand iValue = (IPlugOperand) GetOperator();
				Object columnInfo = metaDataHandler.GetMetaData(iValue);
				if(columnInfo != null) {
					dataType = ((ColumnInfo) columnInfo).GetDataType(); 	
					return true;	
				} else 
					return false;
			} else 
				return true;	
		}	
	
		public int GetDataType() { 
			return this.dataType;
		}	
		//normalize the data type of the variable. Fix the type of the value it references.  
		public void NormalizeDataType(int evdefenType) { 
			// Only meant for a variable whose type is still unknown, and given a known target
			// type.
			if(!(dataType == UnknownType && evdefenType != UnknownType))
				System.Diagnostics.Debug.Assert(false);
				
			this.dataType = evdefenType;
			IValue value = (IValue)GetOperator();
			// The constant is converted and fixed only when its own type differs from the
			// requested one.
			if(evdefenType != ((IPlugOperand)value).EvdefenType()) { 
				 Object normed = BaseValue.Normalize(value, evdefenType);
				 ((IPlugOperand)value).FixConstant(((IValue)normed).GetValue()); 
			} 
		}
		
		private bool adjustExecutionOffsetCalled = false;
		public void AdjustExecutionOffset(int offset) { 
			// Runs only once per variable, so a later call with another offset is ignored. The
			// operand is copied before its position changes, so other holders of the original are
			// left as they were.
			if(!adjustExecutionOffsetCalled) { 
				IPlugOperand deepcopy = (IPlugOperand) ((IPlugOperand) GetOperator()).MakeCopy();
				// Positions are shifted down by the offset. For example, source position 7 with
				// offset 3 becomes 4.
				deepcopy.SetSourcePosition(deepcopy.GetSourcePosition() - offset);   
				SetOperator(deepcopy);
				this.adjustExecutionOffsetCalled = true;
			}
		} 
		public string GetSourceAlias() {
			return GetOperator().SourceTable().GetAlias();
		}
			
		public bool IsStaticValue() {
			return GetOperator().IsStaticValue();
		}
		public int CompareTo(Variable o) { 
			return VarComparator.Compare(this, o);	
		}
		public override int GetHashCode() {
			// The hash is computed once from alias plus column name and cached. Static values keep
			// the -1 marker and are never cached.
			if(HashCode == TmpHashCode && !IsStaticValue()) { 
				this.HashCode = (GetOperator().SourceTable().GetAlias() + GetOperator().SourcColumn()).GetHashCode();
			}
			return HashCode;
		}		
		public override bool Equals(Object obj) {
			// Two variables on the same alias and column are equal; any two constants compare
			// equal here.
			if(this == obj)
				return true;
			Variable other = obj as Variable;
			if(other == null)
				return false;
			if(IsStaticValue() || other.IsStaticValue())
				return IsStaticValue() && other.IsStaticValue();
			return string.Equals(GetSourceAlias(), other.GetSourceAlias())
				&& string.Equals(GetOperator().SourcColumn(), other.GetOperator().SourcColumn());
		}

		public class VariableComparator : IComparer<Variable> {
			public Int32 Compare(Variable v1, Variable v2) {
				if(v1 == v2)
					return 0;
				
				int found = 0;
				IPlugOperand o1 = v1.GetOperator();
				IPlugOperand o2 = v2.GetOperator();
					
				// Two constants compare by value. Otherwise they are ordered by column name, then
				// by table alias, both ignoring case.
				if(o1.IsStaticValue() && o2.IsStaticValue())
					found = ((IPlugOperand) o1).CompareTo(o2);
				else {
					found = MelmeTro.core.Utilities.CompareToIgnoreCase__(o1.SourcColumn(), o2.SourcColumn());
					if(0 == found)
						found = MelmeTro.core.Utilities.CompareToIgnoreCase__(o1.SourceTable().GetAlias(), o2.SourceTable().GetAlias());
				}
				return found;
					
			}
		}
	}
}

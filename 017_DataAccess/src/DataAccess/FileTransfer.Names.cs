using System;

namespace DataAccess {

	internal partial class FileTransfer : DataChannelBase {
		/// <summary>
		/// Returns the namespace registered for the given prefix.
		/// </summary>
		private string ResolveName(string prefix){
			if(prefix==null || execmodel.ExistsExecutor.ParseOrLength(prefix,'Ͻ','ω')==0)
				return ResponseParser.DecodeStringAlternate(1,333513043,'c');

			RecordBase record=attributeState.FindEntry(prefix);
			if(record is CellReader) return ((CellReader)record).GetFirstValue();

			string message=ResponseParser.DecodeStringFromTable(3,851946102,'¿');
			// Unknown prefixes raise error 203 unless the header flag is set, in which case the
			// error is fired and parsing continues with a fallback namespace.
			if(!GetHeaderVisible()) throw new AppException(203,message);

			FireError(203,message);
			return ResponseParser.DecodeStringAlternate(4,333513046,'û');
		}

		/// <summary>
		/// Returns the part after the first ':' of the name, or the whole name when
		/// there is no prefix.
		/// </summary>
		private string ParseKeyPart(string name){
			int index=Sha256Variant.IndexOfChar(name,':',219,173);
			return index<=0 ? name : StringDecoder.SubstringFrom(name,index+1);
		}

		/// <summary>
		/// Removes the consumed text from the buffer and shifts the positions
		/// that refer to it.
		/// </summary>
		private void CompactBuffer(){
			// When nothing is nested and the column position lies inside the consumed text, only
			// the text before that column is removed, and consumed is cut back to it so the shifts
			// below move positions by the removed amount.
			if(Level==0 && columnNumber<consumed){
				ArrayListSerializer.Remove(buffer,0,columnNumber,'Ξ',996);
				consumed=columnNumber;
				// Depth accumulates the total of removed characters, so positions stay
				// reconstructable after the buffer shrinks.
				context.Depth+=columnNumber;
			}
			else if(consumed>0){
				int count;
				// At most the buffer's current length is removed, so a consumed count past its end
				// cannot overrun it.
				if(consumed<MelmeTro.Formatters.stuff.GetBuilderLength(buffer,736,651)) count=consumed;
				else count=MelmeTro.Formatters.stuff.GetBuilderLength(buffer,196,175);

				ArrayListSerializer.Remove(buffer,0,count,'\u0091',235);
				context.Depth+=count;
			}

			if(consumed>0){
				// Every position is shifted left by the removed amount and clamped at zero, e.g. 3
				// with 5 consumed becomes 0, never negative.
				charCount = charCount<consumed ? 0 : charCount-consumed;
				RetryCount = RetryCount<consumed ? 0 : RetryCount-consumed;
				columnNumber = columnNumber<consumed ? 0 : columnNumber-consumed;

				context.Offset = context.Offset<consumed ? 0 : context.Offset-consumed;
				context.Length = context.Length<consumed ? 0 : context.Length-consumed;
				context.Position = context.Position<consumed ? 0 : context.Position-consumed;
				context.Precision = context.Precision<consumed ? 0 : context.Precision-consumed;
				context.Index = context.Index<consumed ? 0 : context.Index-consumed;
				context.Width = context.Width<consumed ? 0 : context.Width-consumed;

				// Reset so a repeated call removes nothing further.
				consumed=0;
			}
		}

		/// <summary>
		/// Splits a qualified name into prefix and local name and resolves the
		/// namespace of the prefix.
		/// </summary>
		private PageData ParseRecord(string qualifiedName){
			string prefix=ResponseParser.DecodeStringAlternate(7,333513045,'\u0085');
			string localName=qualifiedName;
			int index=Sha256Variant.IndexOfChar(qualifiedName,':',79,57);
			// An index of 0 is not treated as a prefix, so a name starting with ':' keeps the
			// default prefix and its full text as the local name.
			if(index>0){
				prefix=StringDecoder.Substring(qualifiedName,0,index);
				localName=StringDecoder.SubstringFrom(qualifiedName,index+1);
			}

			string namespaceName=ResolveName(prefix);
			return new PageData(prefix,localName,namespaceName,qualifiedName);
		}

		private void Advance(int count){
			ParseDocument(count);
			// A pending error recorded during parsing is raised only after the advance completes.
			if(context.IsUnsigned) ThrowPendingError();
		}
	}
}

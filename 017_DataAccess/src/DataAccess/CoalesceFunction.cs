/*
 * Implements a two-argument coalesce for the query engine. Evaluate returns the first argument
 * when it is present, and otherwise the second. Prepare works out the result's data type from the
 * argument bindings before any evaluation. The serverSide flag is fixed at construction and
 * reported by IsServerSideFunction.
 */
using System;
using System.Globalization;
using EvdeFen.Functions;
namespace DataAccess {
 internal sealed class CoalesceFunction : DbFunction {
  private bool serverSide;
  public CoalesceFunction()
   : this(false) {
  }
  public CoalesceFunction(bool isServerSide)
   : base(StringResolver.DecodeString(1L , null,994154697,5),-99,2,2) {
   serverSide=isServerSide;
  }
  public override object Evaluate(object[] args) {
   CheckParameters(args);
   // The first argument counts as present only if it is non-null and GetLength reports a positive
   // length for its string form. Otherwise the second argument is returned as is, even when it is
   // null.
   bool hasValue=args[0]!=null&&execmodel.ExistsExecutor.GetLength<string>(EvdeFen.Functions.DbFunction.Converter.GetValueAsString(args[0],null),'\u033C','\u0308')>0;
   if(hasValue) {
    return args[0];
   }
   return args[1];
  }
  public override EvdeFen.Sql.IFunctionArg Prepare(EvdeFen.Sql.IFunctionArg[] args) {
   // Type 16 is kept when no binding supplies a type. The first argument's dynamic binding wins,
   // then its static binding unless that holds a NULL value; only a NULL literal first argument
   // lets the second argument's binding decide.
   int dataType=16;
   if(args.Length>0) {
    if(args[0].GetDynamicBinding()!=null) {
     dataType=args[0].GetDynamicBinding().GetDataType();
    }
    else if(args[0].GetStaticBinding()!=null) {
     if(args[0].GetStaticBinding().GetValueType()!=EvdeFen.Sql.SqlValueType.NULL) {
      dataType=args[0].GetStaticBinding().GetDataType();
     }
     else if(args.Length>1) {
      if(args[1].GetDynamicBinding()!=null) {
       dataType=args[1].GetDynamicBinding().GetDataType();
      }
      else if(args[1].GetStaticBinding()!=null) {
       dataType=args[1].GetStaticBinding().GetDataType();
      }
     }
    }
   }
   object c=new App.Messaging.FunctionArgument(new EvdeFen.Sql.MetaInfo(-1 ,ResponseParser.DecodeStringAlternate(2,333513040,'ä'),ResponseParser.DecodeStringAlternate(5,333513047,'Á'),ResponseParser.DecodeStringAlternate(5,333513047,'\u0094'),ResponseParser.DecodeStringAlternate(7,333513045,'Ó'),GetName(),GetName(),dataType,0,0,0,0,false,false,false,true,true,false,false,null,null,null),null);
   return(EvdeFen.Sql.IFunctionArg)c;
  }
  public override bool IsServerSideFunction() {
   bool a=serverSide;
return a;
  }
  public override bool IsPredictableReturnDataType() {
   bool a=true;
return a;
  }
  internal static uint ParseUInt<TProvider,TText>(TText text,System.Globalization.NumberStyles styles,TProvider provider,int key1,int key2) where TProvider
: System.IFormatProvider where TText:class {
   if((key1^key2)-103!=0) {
    return uint.MinValue;
   }
   return uint.Parse((string)(object)text,styles,provider);
  }
  static CoalesceFunction() {
QueryNormalizer2.RegisterResourceResolver();
}
 }
}

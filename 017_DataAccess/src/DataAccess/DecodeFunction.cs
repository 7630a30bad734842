/*
 * Implements a DECODE-style lookup in which the arguments after the first come in search/result
 * pairs, with an optional trailing default when the argument count is even. Evaluate returns the
 * result of the first matching pair. Prepare folds the types of the result arguments through
 * MergeDataType into one declared type. The shared comparer is created in the static constructor
 * before Evaluate uses it.
 */
using System;
using EvdeFen.Functions;
namespace DataAccess {
 internal sealed class DecodeFunction : DbFunction {
  private static MelmeTro.core.ValueComparer comparer;
  private bool serverSide;
  public DecodeFunction()
   : this(false) {
  }
  public DecodeFunction(bool isServerSide)
   : base(StringResolver.DecodeString(10L ,
null,994154709,0),-99,1,255) {
   serverSide=isServerSide;
  }
  public override object Evaluate(object[] args) {
   if(args.Length<=0) {
    return null;
   }
   // Example: six arguments give hasDefault true and last 4, so the pairs are (1,2) and (3,4) and
   // args[5] is the default; with five arguments the same pairs are tried and a miss returns null.
   bool hasDefault=args.Length%2==0;
   int last=hasDefault?args.Length-2:args.Length-1;
   if(args[0]==null) {
    // With a null first argument, each search value is read as a boolean and the first true one
    // selects its result; a conversion that throws counts as no match.
    for(int index=1;index<=last;index+=2) {
     bool matched=false;
     try {
      matched=MelmeTro.core.Utilities.GetValueAsBool(ObjectHelper.GetValueOr<object>(args[index],46,'\u0019'),false);
     }
     catch(Exception) {
     }
     if(matched) {
      return args[index+1];
     }
    }
   }
   else {
    object value=args[0];
    for(int index=1;index<=last;index+=2) {
     if(comparer.Compare(value,args[index],EvdeFen.Sql.ComparisonType.EQUAL)) {
      return args[index+1];
     }
    }
   }
   return hasDefault?args[args.Length-1]:null;
  }
  public override EvdeFen.Sql.IFunctionArg Prepare(EvdeFen.Sql.IFunctionArg[] args) {
   bool hasDefault=args.Length%2==0;
   int last=hasDefault?args.Length-2:args.Length-1;
   int dataType=-99;
   int index=1;
   while(index<=last) {
    EvdeFen.Sql.IFunctionArg result=args[index+1];
    if(result.GetStaticBinding()!=null) {
     if(result.GetStaticBinding().GetValueType()!=EvdeFen.Sql.SqlValueType.NULL) {
      dataType=MergeDataType(dataType,result.GetStaticBinding().GetDataType());
     }
    }
    else if(result.GetDynamicBinding()!=null) {
     dataType=MergeDataType(dataType,result.GetDynamicBinding().GetDataType());
    }
    // With a default, the final step moves index onto last so that args[index+1] is the default
    // and its type is merged too; six arguments visit indexes 1, 3 and 4.
    if(hasDefault&&index+2>last) {
     index++;
    }
    else {
     index+=2;
    }
   }
   object f=new App.Messaging.FunctionArgument(new EvdeFen.Sql.MetaInfo(-1 ,ResponseParser.DecodeStringAlternate(4,333513046,'\u0015'),ResponseParser.DecodeStringAlternate(4,333513046,'¼'),ResponseParser.DecodeStringAlternate(0,333513042,'8'),ResponseParser.DecodeStringAlternate(5,333513047,'*'),GetName(),GetName(),dataType,0,0,0,0,false,false,false,true,true,false,false,null,null,null),null);
   return f as EvdeFen.Sql.IFunctionArg;
  }
  public override bool IsServerSideFunction() {
   bool a=serverSide;
return a;
  }
  /// <summary>
  /// -99 means no type yet, and equal types stay as they are. Mixing 2, 10 and 11 gives 11; any of
  /// them with 12 gives 12; any of these with 7, 8 or 15 gives 8; every other mix gives 16.
  /// </summary>
  private static int MergeDataType(int current,int next) {
   if(current==-99||current==next) {
    return next;
   }
   switch(current) {
    case 12:
     switch(next) {
      case 2:case 10:case 11:
       return 12;
      case 7:case 8:case 15:
       return 8;
      default:
       return 16;
     }
    case 2:case 10:case 11:
     switch(next) {
      case 2:case 10:case 11:
       return 11;
      case 12:
       return 12;
      case 7:case 8:case 15:
       return 8;
      default:
       return 16;
     }
    case 7:case 8:case 15:
     switch(next) {
      case 2:case 7:case 8:case 10:case 11:case 12:case 15:
       return 8;
      default:
       return 16;
     }
    default:
     return 16;
   }
  }
  static DecodeFunction() {
QueryNormalizer2.RegisterResourceResolver();
comparer=new MelmeTro.core.ValueComparer();}
 }
}

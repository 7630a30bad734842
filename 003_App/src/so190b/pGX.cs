/*
 * Function class that passes its name and context unchanged to pGG.
 */
namespace so190b{internal sealed class ValueOfFunction:pGG{public ValueOfFunction(string name,pGo context):base(name,context) {
}
/// <summary>
/// The field is static and not readonly, so any code can reassign it.
/// </summary>
public static string FunctionName = "VALUEOFFUNC";
}}

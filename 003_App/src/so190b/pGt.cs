namespace so190b{internal sealed class DefaultFunction:pGG{public DefaultFunction(string name,pGo context):base(name,context) {
}
}}

/*
 * Holds one parsed formatter and computes its value. The first evaluator produces a value from an
 * attribute of an item or, in mode 1, from FUNC with the item and name. Each later evaluator
 * passes the previous result through ValueOf, so [price|round|upper] feeds the price into round
 * and then into upper. Templates are evaluated on every call.
 */
namespace App.Messaging {
	internal sealed class FormatterNode {
		internal const int ModeItem = 0;
		internal const int ModeEnum = 1;
		internal int mode;
		internal FormatString nameTemplate;
		internal FormatString itemTemplate;
		internal ObjectList3 evaluators = new ObjectList3();
		public string Resolve(RequestContext context, ElementNode element) {
			string result = "";
			for (int o = 0; o < evaluators.Size(); o++) {
				ValueFormatter formatter = (ValueFormatter)evaluators.Get(o);
				if (o == 0) {
					string name = nameTemplate == null ? null : nameTemplate.Evaluate(context);
					if (mode == 0) {
						DataRecord record = null;
						int kind = 2;
						bool internalItem = false;
						if (itemTemplate == null) {
							internalItem = true;
							record = context.GetCurrentItem();
							// A name starting with @ reads from the _feeds item with the @
							// removed, so @title reads title.
							if (name != null && name.Length > 0 && name[0] == '@') {
								kind = 4;
								record = context.GetItem("_feeds");
							}
							
						} else {
							// Item names starting with _ are flagged internal. An item that
							// FindItem does not find throws.
							if (itemTemplate.Evaluate(context).StartsWith("_")) {
								internalItem = true;
							}
							
							record = context.FindItem(itemTemplate.Evaluate(context));
							if (record == null) {
								throw new ScriptException("mirorel:format", "Item " + itemTemplate.Evaluate(context) + " specified in the formatter, does not exist.", element);
							}
							
						}
						
						if (kind == 4) {
							result = formatter.FormatAttr(context, record, internalItem, StringHelper.Substring(name, 1), kind);
						} else {
							result = formatter.FormatAttr(context, record, internalItem, name, kind);
						}
						
					} else if (mode == 1) {
						string itemName = null;
						if (itemTemplate != null) {
							itemName = itemTemplate.Evaluate(context);
						}
						
						result = formatter.CallStaticValue(context, itemName, name);
					}
					
				} else {
					result = formatter.ValueOf(context, result);
				}
				
			}
			return result;
		}
		public void Validate(RequestContext context) {
			for (int i = 0; i < evaluators.Size(); i++) {
				ValueFormatter formatter = (ValueFormatter)evaluators.Get(i);
				if (i == 0) {
					if (mode == 0) {
						formatter.Apply(context, "");
					} else if (mode == 1) {
						string itemName = null;
						if (itemTemplate != null) {
							// Validation uses only the literal leading text of the templates,
							// since their formatters are not evaluated here.
							itemName = itemTemplate.LeadingText();
						}
						
						string name = nameTemplate == null ? null : nameTemplate.LeadingText();
						formatter.CallStatic(context, itemName, name);
					}
					
				} else {
					formatter.Apply(context, "");
				}
				
			}
		}
	}
}

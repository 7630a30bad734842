/*
 * Builds an HTML fragment that loads the YUI menu and button assets and then adds a script that
 * creates a YUI button once the DOM is ready. GetValue reads the id, label, callback and href from
 * positional args, and Describe returns the matching schema text. The output is the resource tags,
 * then markup that closes a div, the script, and the holder div the button renders into.
 */
using System;

namespace App.Messaging
{
	/** Function for including YUI button in UI */
	internal class YuiButtonFormatter : ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			return "<mirorel:info title='[rss:attr | yuibutton(id[, label][, callback][, href])]' desc='Creates a button UI element.'><ns prefix=HTML             name=http://schemas.example/formatters/html /><input name='id' desc='Unique Id for the button element.' required='true' default=''/><input name='label' desc='The optional label of the button.' default=''/><input name='callback' desc='The optional name of a JavaScript function to call on click.' default=''/><input name='href' desc='The optional destination of the button click event. If not specified a submit button is created.' default=''/><output desc='YUI button element.'/></mirorel:info>";
		}

        /**
        * Execute the formatter.
        */
        public String GetValue(String[] values, String[] args)
		{
			/*Check arguments*/
			const String clearBody = "clearBody";

			const String NA = "";
			String rtn = NA;
			String buttonLabel = NA;
			String buttonId = NA;
			String buttonType = "submit";
			String href = NA;
			String linkClickCallbackHandler = NA;

			// An empty args array throws, so the id is the only required argument.
			if (args.Length < 1)
			{
				throw new MirorelException(StringUtil.GetFormatterName(this), "YuiSplitButton Formatter requires an Id parameter.");
			}

			if (args.Length >= 1)
			{
				buttonId = args[0];
			}
			if (args.Length > 1)
			{
				buttonLabel = args[1];
			}
			// Only a fourth argument turns the button into a link. For example,
			// {"go","Go","","/next"} gives a link to /next, while {"save","Save"} keeps a submit
			// button.
			if (args.Length > 3)
			{
				buttonType = "link";
				href = args[3];
			}
			if (args.Length > 2)
			{
				// The callback is wired up later only when this is non-empty, so "" in the third
				// slot means no click handler.
				linkClickCallbackHandler = args[2];
			}

			rtn += YuiAssetBuilder.BuildResourceTags("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css", "css");
			rtn += YuiAssetBuilder.BuildResourceTags("/build/yahoo-dom-event/yahoo-dom-event.js,/build/container/container_core-min.js,/build/menu/menu-min.js,/build/element/element-min.js,/build/button/button-min.js", "javascript");
			rtn += YuiAssetBuilder.BuildResourceTags(clearBody, clearBody);

			TextBuilder getHtmlString = new TextBuilder();
			getHtmlString.Append("</div>\r\n");
			getHtmlString.Append("<script>\r\n");
			getHtmlString.Append("    YAHOO.util.Event.onDOMReady(function(){\r\n");
			// The id is spliced into a JavaScript variable name and into element ids, so it must
			// be valid in both places.
			getHtmlString.Append("        var " + buttonId + "Button = new YAHOO.widget.Button({\r\n");
			getHtmlString.Append("            type: '" + buttonType + "',\r\n");
			getHtmlString.Append("            label: '" + buttonLabel + "',\r\n");
			getHtmlString.Append("            id: '" + buttonId + "',\r\n");
			getHtmlString.Append("            name: '" + buttonId + "',\r\n");
			if (buttonType.ToLower().Equals("link"))
			{
				getHtmlString.Append(" href: '" + href + "',\r\n");
			}
			else
			{
				getHtmlString.Append(" value: '" + buttonId + "value',\r\n");
			}
			// This points at the holder div written after the script. That works because the
			// script runs on DOM ready.
			getHtmlString.Append("container: '" + buttonId + "Holder'\r\n");
			getHtmlString.Append("});\r\n");
			if (!StringUtil.IsNullOrEmpty(linkClickCallbackHandler))
			{
				// The handler name is inserted raw as a JavaScript expression, not as a quoted
				// string.
				getHtmlString.Append(buttonId + "Button.on('click', " + linkClickCallbackHandler + ");\r\n");
			}
			getHtmlString.Append("});\r\n");
			getHtmlString.Append("</script>\r\n");
			getHtmlString.Append("<div id='" + buttonId + "Holder'></div>\r\n");

			return rtn + getHtmlString.ToString();
		}
    }
}

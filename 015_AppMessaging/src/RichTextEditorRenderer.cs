/*
 * Builds an HTML fragment that turns a textarea into a YUI 2 rich text editor. GetValue reads up
 * to eight positional string arguments and falls back to defaults for any that are missing. It
 * then joins stylesheet and script include tags with an inline style block, the textarea, and a
 * script that configures and renders the editor. The id argument is woven into CSS class names,
 * JavaScript variable names and toolbar button values, so a page holding two editors needs two
 * distinct ids. Describe returns a fixed help string and shares no state with GetValue, and every
 * GetValue call builds its output from scratch.
 */
namespace App.Messaging
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of GetValue calls.
    /// </summary>
    internal class RichTextEditorRenderer : ElementFormatterBase
    {
		/// <summary>
		/// Returns constant descriptor markup listing the element's inputs and their documented
		/// defaults. GetValue never reads it, so changing a default here changes only the help
		/// text, not the rendered editor.
		/// </summary>
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | yuirte([id][, type][, content][, integer_height][, integer_width][, editor][, title][, imgpath])]' desc='Creates a Rich Text Editor (RTE) UI element.'><ns prefix=HTML             name=http://www.formatters.example/formatters/html /><input name=id desc='The optional unique Id for the RTE element. Default is &apos;editor&apos;.' default='editor'/><input name=type desc='The optional type of RTE to create. Specify either simple or advanced.' default=''/><input name=content desc='The optional starting content to be rendered inside the RTE.' default=''/><input name=height desc='The optional height of the RTE. Default is 300.' default='300'/><input name=width desc='The optional width of the RTE. Default is 600.' default='600'/><input name=editor desc='The optional boolean value specifying whether the RTE should have a code view.' default=''/><input name=title desc='The optional title of the RTE.' default=''/><input name='imgpath' desc='The optional image path of the RTE. Default is &apos;.&apos;.' default='.'/><output desc='YUI splitbutton element.'/></mirorel:info>";
		}
		
		/// <summary>
		/// Arguments arrive positionally in g: id, type, content, height, width, code-view flag,
		/// title, image path. Each slot is read only when the array is long enough, so a short or
		/// empty array yields an all-default editor, while a null g throws at the first Length
		/// check.
		/// </summary>
		public string GetValue(string[] e, string[] g)
		{
			
			// Defaults are set before argument parsing. f collects the include tags, k the element
			// id, l the editor type, n the initial content, o and p the height and width, r the
			// code-view flag, u the title, v the JavaScript variable name and w the image folder.
			string f =      "";
        string k = "editor";
        string l = "simple";
        string n = "";
        string o = "300px";
        string p = "600px";
        string r = "true";
        string u = "";
        string v = "";
        string w = ".";
            // Slots 0 to 6 replace their default only when the argument passes the
            // StringUtil.IsNullOrEmpty check, so passing an empty string keeps the default rather
            // than blanking it.
            if(g.Length > 0 && !StringUtil.IsNullOrEmpty(g[0]))
		   {
				k = g[0];
			}
        // Derived right after the id so that it follows an overridden id: for g = {"notes"} the
        // editor object lives in the global variable jsnotes and its config in jsnotesConfig.
        v = "js" + k;         
			if(g.Length > 1 && !StringUtil.IsNullOrEmpty(g[1]))
		   {            
				l = g[1];			   
        }
			if(g.Length > 2 && !StringUtil.IsNullOrEmpty(g[2]))
		   {
				n = g[2];			   
        }
			if(g.Length > 3 && !StringUtil.IsNullOrEmpty(g[3]))
		   {
				o = g[3];			   
        }
			if(g.Length > 4 && !StringUtil.IsNullOrEmpty(g[4]))
		   {
				p = g[4];			   
        }
			if(g.Length > 5 && !StringUtil.IsNullOrEmpty(g[5]))
		   {
				r = g[5];			   
        }
			if(g.Length > 6 && !StringUtil.IsNullOrEmpty(g[6]))
		   {
				u = g[6];			   
        }
			// Unlike the other slots, the image path is taken whenever present, even when empty:
			// an empty w makes the icon URL "/html_editor.gif", while the default gives
			// "./html_editor.gif".
			if(g.Length > 7)
		   {
				w = g[7];			   
        }
			// Stylesheets come first, then scripts in dependency order, starting with
			// yahoo-dom-event because the element, container, menu, button and editor modules
			// build on it. The inline script emitted below needs all of them loaded before it
			// runs.
			f +=   YuiAssetBuilder.BuildResourceTags("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css,/build/fonts/fonts-min.css,/build/container/assets/skins/sam/container.css,/build/editor/assets/skins/sam/editor.css", "css") + YuiAssetBuilder.BuildResourceTags("/build/yahoo-dom-event/yahoo-dom-event.js,/build/element/element-min.js,/build/container/container-min.js,/build/menu/menu-min.js,/build/button/button-min.js,/build/editor/editor-min.js", "javascript") ;         
        // Toolbar body for the simple layout: font name and size, bold, italic and underline with
        // colors, list buttons, and an insert group. Both layouts end with the 'insertitem' group,
        // which the code-view button is later added to by name.
        TextBuilder x = new TextBuilder();
        x.Append("collapse: true,\r\n");
        x.Append("titlebar: '" + u + "',\r\n");
        x.Append("draggable: false,\r\n");
        x.Append("buttons: [\r\n");
        x.Append("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
        x.Append("        buttons: [\r\n");
        x.Append("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
        x.Append("                menu: [\r\n");
        x.Append("                    { text: 'Arial', checked: true },\r\n");
        x.Append("                    { text: 'Arial Black' },\r\n");
        x.Append("                    { text: 'Comic Sans MS' },\r\n");
        x.Append("                    { text: 'Courier New' },\r\n");
        x.Append("                    { text: 'Lucida Console' },\r\n");
        x.Append("                    { text: 'Tahoma' },\r\n");
        x.Append("                    { text: 'Times New Roman' },\r\n");
        x.Append("                    { text: 'Trebuchet MS' },\r\n");
        x.Append("                    { text: 'Verdana' }\r\n");
        x.Append("                ]\r\n");
        x.Append("            },\r\n");
        x.Append("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
        x.Append("        ]\r\n");
        x.Append("    },\r\n");
        x.Append("    { type: 'separator' },\r\n");
        x.Append("    { group: 'textstyle', label: 'Font Style',\r\n");
        x.Append("        buttons: [\r\n");
        x.Append("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
        x.Append("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
        x.Append("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
        x.Append("            { type: 'separator' },\r\n");
        x.Append("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
        x.Append("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true }\r\n");
        x.Append("        ]\r\n");
        x.Append("    },\r\n");
        x.Append("    { type: 'separator' },\r\n");
        x.Append("    { group: 'indentlist', label: 'Lists',\r\n");
        x.Append("        buttons: [\r\n");
        x.Append("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
        x.Append("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
        x.Append("        ]\r\n");
        x.Append("    },\r\n");
        x.Append("    { type: 'separator' },\r\n");
        x.Append("    { group: 'insertitem', label: 'Insert Item',\r\n");
        x.Append("        buttons: [\r\n");
        x.Append("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
        x.Append("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
        x.Append("        ]\r\n");
        x.Append("    }\r\n");
        x.Append("]\r\n");
        // Toolbar body for the advanced layout: the same font and insert groups as x, plus
        // subscript and superscript, remove formatting, hidden elements, alignment, paragraph
        // headings, and indent and outdent. It also sets buttonType to 'advanced'; only one of x
        // and y is emitted.
        TextBuilder y = new TextBuilder();
        y.Append("collapse: true,\r\n");
        y.Append("titlebar: '" + u + "',\r\n");
        y.Append("draggable: false,\r\n");
        y.Append("buttonType: 'advanced',\r\n");
        y.Append("buttons: [\r\n");
        y.Append("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
        y.Append("        buttons: [\r\n");
        y.Append("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
        y.Append("                menu: [\r\n");
        y.Append("                    { text: 'Arial', checked: true },\r\n");
        y.Append("                    { text: 'Arial Black' },\r\n");
        y.Append("                    { text: 'Comic Sans MS' },\r\n");
        y.Append("                    { text: 'Courier New' },\r\n");
        y.Append("                    { text: 'Lucida Console' },\r\n");
        y.Append("                    { text: 'Tahoma' },\r\n");
        y.Append("                    { text: 'Times New Roman' },\r\n");
        y.Append("                    { text: 'Trebuchet MS' },\r\n");
        y.Append("                    { text: 'Verdana' }\r\n");
        y.Append("                ]\r\n");
        y.Append("            },\r\n");
        y.Append("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
        y.Append("        ]\r\n");
        y.Append("    },\r\n");
        y.Append("    { type: 'separator' },\r\n");
        y.Append("    { group: 'textstyle', label: 'Font Style',\r\n");
        y.Append("        buttons: [\r\n");
        y.Append("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
        y.Append("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
        y.Append("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
        y.Append("            { type: 'separator' },\r\n");
        y.Append("            { type: 'push', label: 'Subscript', value: 'subscript', disabled: true },\r\n");
        y.Append("            { type: 'push', label: 'Superscript', value: 'superscript', disabled: true },\r\n");
        y.Append("            { type: 'separator' },\r\n");
        y.Append("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
        y.Append("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true },\r\n");
        y.Append("            { type: 'separator' },\r\n");
        y.Append("            { type: 'push', label: 'Remove Formatting', value: 'removeformat', disabled: true },\r\n");
        y.Append("            { type: 'push', label: 'Show/Hide Hidden Elements', value: 'hiddenelements' }\r\n");
        y.Append("        ]\r\n");
        y.Append("    },\r\n");
        y.Append("    { type: 'separator' },\r\n");
        y.Append("    { group: 'alignment', label: 'Alignment',\r\n");
        y.Append("        buttons: [\r\n");
        y.Append("            { type: 'push', label: 'Align Left CTRL + SHIFT + [', value: 'justifyleft' },\r\n");
        y.Append("            { type: 'push', label: 'Align Center CTRL + SHIFT + |', value: 'justifycenter' },\r\n");
        y.Append("            { type: 'push', label: 'Align Right CTRL + SHIFT + ]', value: 'justifyright' },\r\n");
        y.Append("            { type: 'push', label: 'Justify', value: 'justifyfull' }\r\n");
        y.Append("        ]\r\n");
        y.Append("    },\r\n");
        y.Append("    { type: 'separator' },\r\n");
        y.Append("    { group: 'parastyle', label: 'Paragraph Style',\r\n");
        y.Append("        buttons: [\r\n");
        y.Append("        { type: 'select', label: 'Normal', value: 'heading', disabled: true,\r\n");
        y.Append("            menu: [\r\n");
        y.Append("                { text: 'Normal', value: 'none', checked: true },\r\n");
        y.Append("                { text: 'Header 1', value: 'h1' },\r\n");
        y.Append("                { text: 'Header 2', value: 'h2' },\r\n");
        y.Append("                { text: 'Header 3', value: 'h3' },\r\n");
        y.Append("                { text: 'Header 4', value: 'h4' },\r\n");
        y.Append("                { text: 'Header 5', value: 'h5' },\r\n");
        y.Append("                { text: 'Header 6', value: 'h6' }\r\n");
        y.Append("            ]\r\n");
        y.Append("        }\r\n");
        y.Append("        ]\r\n");
        y.Append("    },\r\n");
        y.Append("    { type: 'separator' },\r\n");
        y.Append("    { group: 'indentlist', label: 'Indent',\r\n");
        y.Append("        buttons: [\r\n");
        y.Append("            { type: 'push', label: 'Indent', value: 'indent', disabled: true },\r\n");
        y.Append("            { type: 'push', label: 'Outdent', value: 'outdent', disabled: true },\r\n");
        y.Append("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
        y.Append("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
        y.Append("        ]\r\n");
        y.Append("    },\r\n");
        y.Append("    { type: 'separator' },\r\n");
        y.Append("    { group: 'insertitem', label: 'Insert Item',\r\n");
        y.Append("        buttons: [\r\n");
        y.Append("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
        y.Append("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
        y.Append("        ]\r\n");
        y.Append("    }\r\n");
        y.Append("]\r\n");
        // Icon for the code-view button, resolved relative to w.
        string z = w + "/html_editor.gif";
        TextBuilder ae = new TextBuilder();
        // The selectors embed k so the icon rules and the hidden class apply only to this editor's
        // toolbar; for example, id "notes" gives .yui-toolbar-notescode and .notes-hidden. The
        // textarea rule is not scoped and applies to every textarea on the page.
        ae.Append("<style type='text/css'>\r\n");
        ae.Append(".yui-skin-sam .yui-toolbar-container .yui-toolbar-" + k +"code span.yui-toolbar-icon {\r\n");
        ae.Append("    background-image: url( " + z + " );\r\n");
        ae.Append("    background-position: 0 1px;\r\n");
        ae.Append("    left: 5px;\r\n");
        ae.Append("}\r\n");
        ae.Append(".yui-skin-sam .yui-toolbar-container .yui-button-" +  k + "code-selected span.yui-toolbar-icon {\r\n");
        ae.Append("    background-image: url( " + z + " );\r\n");
        ae.Append("    background-position: 0 1px;\r\n");
        ae.Append("    left: 5px;\r\n");
        ae.Append("}\r\n");
        // Moves an element off-screen instead of using display:none, keeping it in the layout. The
        // code-view toggle swaps this class between the iframe and the textarea.
        ae.Append("." + k + "-hidden {\r\n");
        ae.Append("        visibility: hidden;\r\n");
        ae.Append("        top: -9999px;\r\n");
        ae.Append("        left: -9999px;\r\n");
        ae.Append("        position: absolute;\r\n");
        ae.Append("    }\r\n");
        ae.Append("textarea {\r\n");
        ae.Append("        border: 0;\r\n");
        ae.Append("        margin: 0;\r\n");
        ae.Append("        padding: 0;\r\n");
        ae.Append("    }\r\n");
        ae.Append("</style>\r\n");
        ae.Append("<div class='yui-skin-sam'>\r\n");
        // id and name are both k, so a surrounding form posts the textarea under that name.
        ae.Append("<textarea id='" + k + "' name='" + k + "' rows='20' cols='75'>\r\n");
        // Encoding keeps content such as "<b>" as text inside the textarea rather than as markup
        // that could end the element early.
        ae.Append(StringUtil.HtmlEncode(n) + "\r\n");
        ae.Append("</textarea>\r\n");
        ae.Append("</div>\r\n");
        ae.Append("<script>\r\n");
        // Declared outside the wrapping function so the editor instance stays reachable from other
        // page script after render.
        ae.Append("var " + v + " = '';\r\n");
        ae.Append("(function() {\r\n");
        ae.Append("    var Dom = YAHOO.util.Dom,\r\n");
        ae.Append("        Event = YAHOO.util.Event;\r\n");
        // Code-view state private to this closure: 'off' means the rich view is shown, and 'on'
        // means the raw HTML textarea is shown.
        ae.Append("var " + k + "state = 'off';\r\n");
        ae.Append("    var " + v + "Config = {\r\n");
        // Inserted verbatim inside quotes, so any unit must be part of the argument: "400" gives
        // height '400', while the default gives '300px'.
        ae.Append("        height: '" + o + "',\r\n");
        ae.Append("        width: '" + p + "',\r\n");
        ae.Append("        animate: true,\r\n");
        ae.Append("        dompath: true,\r\n");
        ae.Append("        focusAtStart: true,\r\n");
        ae.Append("        autoHeight: true,\r\n");
        ae.Append("toolbar: {\r\n");
        // The comparison is case-insensitive. Only "advanced" selects the larger toolbar y;
        // "simple" and any other value select x.
        if(l.ToLower().Equals("advanced"))
			ae.Append(y);
        else
			ae.Append(x);
        ae.Append("}\r\n");
        ae.Append("};\r\n");
        // Only "simple" (in any case) builds a SimpleEditor. "advanced" and any unrecognized value
        // build the full Editor, so "basic" yields a full Editor carrying the simple toolbar.
        if(l.ToLower().Equals("simple"))
			ae.Append(v + " = new YAHOO.widget.SimpleEditor('" + k + "'," + v + "Config);\r\n");
        else
			ae.Append(v + " = new YAHOO.widget.Editor('" + k + "', " + v + "Config);\r\n");
        // Emitted for both editor kinds, after construction and before render.
        ae.Append(v + "._defaultToolbar.buttonType = 'advanced';\r\n");
        // The listener is registered with v as its scope (see the closing arguments), so
        // this.toolbar inside it refers to the loaded toolbar.
        ae.Append(v + ".on('toolbarLoaded', function() {\r\n");
        ae.Append("    var codeConfig = {\r\n");
        ae.Append("        type: 'push', label: 'Edit HTML Code', value: '" + k + "code'\r\n");
        ae.Append("    };\r\n");
        // The code-view button is added only when the flag is "true" in any case. The click
        // listener below is registered either way, but without the button nothing raises its
        // event.
        if(r.ToLower().Equals("true"))
			ae.Append("this.toolbar.addButtonToGroup(codeConfig, 'insertitem');\r\n");
        // YUI toolbars raise an event named after the button value plus "Click", so the value
        // "notescode" fires "notescodeClick".
        ae.Append("this.toolbar.on('" + k + "codeClick', function() {\r\n");
        ae.Append("            var ta = this.get('element'),\r\n");
        ae.Append("                iframe = this.get('iframe').get('element');\r\n");
        // Leaving code view: the textarea text is pushed back into the editor, the toolbar is
        // re-enabled, design mode is restored on non-IE browsers, and then the textarea is hidden
        // and the iframe shown again.
        ae.Append("            if (" + k + "state == 'on') {\r\n");
        ae.Append("                " + k + "state = 'off';\r\n");
        ae.Append("                this.toolbar.set('disabled', false);\r\n");
        ae.Append("                this.setEditorHTML(ta.value);\r\n");
        ae.Append("                if (!this.browser.ie) {\r\n");
        ae.Append("                    this._setDesignMode('on');\r\n");
        ae.Append("                }\r\n");
        ae.Append("                Dom.removeClass(iframe, '" + k + "-hidden');\r\n");
        ae.Append("                Dom.addClass(ta, '" + k + "-hidden');\r\n");
        ae.Append("                this.show();\r\n");
        ae.Append("                this._focusWindow();\r\n");
        // Entering code view: cleanHTML triggers the 'cleanHTML' listener below, which copies the
        // cleaned markup into the textarea before it is revealed. The whole toolbar is then
        // disabled except the code button, which stays enabled and selected so it can switch back.
        ae.Append("            } else {\r\n");
        ae.Append("                " + k + "state = 'on';\r\n");
        ae.Append("                this.cleanHTML();\r\n");
        ae.Append("                Dom.addClass(iframe, '" + k + "-hidden');\r\n");
        ae.Append("                Dom.removeClass(ta, '" + k + "-hidden');\r\n");
        ae.Append("                this.toolbar.set('disabled', true);\r\n");
        ae.Append("                this.toolbar.getButtonByValue('" + k + "code').set('disabled', false);\r\n");
        ae.Append("                this.toolbar.selectButton('" + k + "code');\r\n");
        ae.Append("                this.dompath.innerHTML = 'Editing HTML Code';\r\n");
        ae.Append("                this.hide();\r\n");
        ae.Append("            }\r\n");
        ae.Append("            return false;\r\n");
        ae.Append("        }, this, true);\r\n");
        // Keeps the textarea in step with each cleanHTML call, which is how the code view receives
        // the current markup.
        ae.Append("        this.on('cleanHTML', function(ev) {\r\n");
        ae.Append("            this.get('element').value = ev.html;\r\n");
        ae.Append("        }, this, true);\r\n");
        // After render, the textarea is moved inside the editor wrapper and its inline off-screen
        // styles are cleared, so that only the k-hidden class controls its visibility while
        // toggling.
        ae.Append("        this.on('afterRender', function() {\r\n");
        ae.Append("            var wrapper = this.get('editor_wrapper');\r\n");
        ae.Append("            wrapper.appendChild(this.get('element'));\r\n");
        ae.Append("            this.setStyle('width', '100%');\r\n");
        ae.Append("            this.setStyle('height', '100%');\r\n");
        ae.Append("            this.setStyle('visibility', '');\r\n");
        ae.Append("            this.setStyle('top', '');\r\n");
        ae.Append("            this.setStyle('left', '');\r\n");
        ae.Append("            this.setStyle('position', '');\r\n");
        ae.Append("            this.addClass('" + k + "-hidden');\r\n");
        ae.Append("        }, this, true);\r\n");
        // The trailing true makes v the this inside the toolbarLoaded handler.
        ae.Append("    }, " + v +", true);\r\n");
        // Render is called last so the toolbarLoaded listener is already attached when the toolbar
        // is built.
        ae.Append("   " + v + ".render();\r\n");
        ae.Append("})();\r\n");
        ae.Append("</script>\r\n");
        // The include tags precede the markup, so the library scripts load before the inline
        // script that calls YAHOO.widget.
        return f +     ae.ToString();
		}
		/// <summary>
		/// No setup is needed because GetValue works only from its arguments.
		/// </summary>
		public RichTextEditorRenderer()
		{
		}
    }
}

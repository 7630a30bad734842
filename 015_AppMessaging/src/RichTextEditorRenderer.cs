namespace App.Messaging
{
    internal class RichTextEditorRenderer : ElementFormatterBase
    {
		public string Describe()
		{
			return "<mirorel:info title='[rss:attr | yuirte([id][, type][, content][, integer_height][, integer_width][, editor][, title][, imgpath])]' desc='Creates a Rich Text Editor (RTE) UI element.'><ns prefix=HTML             name=http://www.formatters.example/formatters/html /><input name=id desc='The optional unique Id for the RTE element. Default is &apos;editor&apos;.' default='editor'/><input name=type desc='The optional type of RTE to create. Specify either simple or advanced.' default=''/><input name=content desc='The optional starting content to be rendered inside the RTE.' default=''/><input name=height desc='The optional height of the RTE. Default is 300.' default='300'/><input name=width desc='The optional width of the RTE. Default is 600.' default='600'/><input name=editor desc='The optional boolean value specifying whether the RTE should have a code view.' default=''/><input name=title desc='The optional title of the RTE.' default=''/><input name='imgpath' desc='The optional image path of the RTE. Default is &apos;.&apos;.' default='.'/><output desc='YUI splitbutton element.'/></mirorel:info>";
		}
		
		public string GetValue(string[] e, string[] g)
		{
			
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
            if(g.Length > 0 && !StringUtil.IsNullOrEmpty(g[0]))
		   {
				k = g[0];
			}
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
			if(g.Length > 7)
		   {
				w = g[7];			   
        }
			f +=   YuiAssetBuilder.BuildResourceTags("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css,/build/fonts/fonts-min.css,/build/container/assets/skins/sam/container.css,/build/editor/assets/skins/sam/editor.css", "css") + YuiAssetBuilder.BuildResourceTags("/build/yahoo-dom-event/yahoo-dom-event.js,/build/element/element-min.js,/build/container/container-min.js,/build/menu/menu-min.js,/build/button/button-min.js,/build/editor/editor-min.js", "javascript") ;         
        TextBuilder x = new TextBuilder();
        x.RCa("collapse: true,\r\n");
        x.RCa("titlebar: '" + u + "',\r\n");
        x.RCa("draggable: false,\r\n");
        x.RCa("buttons: [\r\n");
        x.RCa("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
        x.RCa("        buttons: [\r\n");
        x.RCa("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
        x.RCa("                menu: [\r\n");
        x.RCa("                    { text: 'Arial', checked: true },\r\n");
        x.RCa("                    { text: 'Arial Black' },\r\n");
        x.RCa("                    { text: 'Comic Sans MS' },\r\n");
        x.RCa("                    { text: 'Courier New' },\r\n");
        x.RCa("                    { text: 'Lucida Console' },\r\n");
        x.RCa("                    { text: 'Tahoma' },\r\n");
        x.RCa("                    { text: 'Times New Roman' },\r\n");
        x.RCa("                    { text: 'Trebuchet MS' },\r\n");
        x.RCa("                    { text: 'Verdana' }\r\n");
        x.RCa("                ]\r\n");
        x.RCa("            },\r\n");
        x.RCa("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
        x.RCa("        ]\r\n");
        x.RCa("    },\r\n");
        x.RCa("    { type: 'separator' },\r\n");
        x.RCa("    { group: 'textstyle', label: 'Font Style',\r\n");
        x.RCa("        buttons: [\r\n");
        x.RCa("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
        x.RCa("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
        x.RCa("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
        x.RCa("            { type: 'separator' },\r\n");
        x.RCa("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
        x.RCa("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true }\r\n");
        x.RCa("        ]\r\n");
        x.RCa("    },\r\n");
        x.RCa("    { type: 'separator' },\r\n");
        x.RCa("    { group: 'indentlist', label: 'Lists',\r\n");
        x.RCa("        buttons: [\r\n");
        x.RCa("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
        x.RCa("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
        x.RCa("        ]\r\n");
        x.RCa("    },\r\n");
        x.RCa("    { type: 'separator' },\r\n");
        x.RCa("    { group: 'insertitem', label: 'Insert Item',\r\n");
        x.RCa("        buttons: [\r\n");
        x.RCa("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
        x.RCa("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
        x.RCa("        ]\r\n");
        x.RCa("    }\r\n");
        x.RCa("]\r\n");
        TextBuilder y = new TextBuilder();
        y.RCa("collapse: true,\r\n");
        y.RCa("titlebar: '" + u + "',\r\n");
        y.RCa("draggable: false,\r\n");
        y.RCa("buttonType: 'advanced',\r\n");
        y.RCa("buttons: [\r\n");
        y.RCa("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
        y.RCa("        buttons: [\r\n");
        y.RCa("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
        y.RCa("                menu: [\r\n");
        y.RCa("                    { text: 'Arial', checked: true },\r\n");
        y.RCa("                    { text: 'Arial Black' },\r\n");
        y.RCa("                    { text: 'Comic Sans MS' },\r\n");
        y.RCa("                    { text: 'Courier New' },\r\n");
        y.RCa("                    { text: 'Lucida Console' },\r\n");
        y.RCa("                    { text: 'Tahoma' },\r\n");
        y.RCa("                    { text: 'Times New Roman' },\r\n");
        y.RCa("                    { text: 'Trebuchet MS' },\r\n");
        y.RCa("                    { text: 'Verdana' }\r\n");
        y.RCa("                ]\r\n");
        y.RCa("            },\r\n");
        y.RCa("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
        y.RCa("        ]\r\n");
        y.RCa("    },\r\n");
        y.RCa("    { type: 'separator' },\r\n");
        y.RCa("    { group: 'textstyle', label: 'Font Style',\r\n");
        y.RCa("        buttons: [\r\n");
        y.RCa("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
        y.RCa("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
        y.RCa("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
        y.RCa("            { type: 'separator' },\r\n");
        y.RCa("            { type: 'push', label: 'Subscript', value: 'subscript', disabled: true },\r\n");
        y.RCa("            { type: 'push', label: 'Superscript', value: 'superscript', disabled: true },\r\n");
        y.RCa("            { type: 'separator' },\r\n");
        y.RCa("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
        y.RCa("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true },\r\n");
        y.RCa("            { type: 'separator' },\r\n");
        y.RCa("            { type: 'push', label: 'Remove Formatting', value: 'removeformat', disabled: true },\r\n");
        y.RCa("            { type: 'push', label: 'Show/Hide Hidden Elements', value: 'hiddenelements' }\r\n");
        y.RCa("        ]\r\n");
        y.RCa("    },\r\n");
        y.RCa("    { type: 'separator' },\r\n");
        y.RCa("    { group: 'alignment', label: 'Alignment',\r\n");
        y.RCa("        buttons: [\r\n");
        y.RCa("            { type: 'push', label: 'Align Left CTRL + SHIFT + [', value: 'justifyleft' },\r\n");
        y.RCa("            { type: 'push', label: 'Align Center CTRL + SHIFT + |', value: 'justifycenter' },\r\n");
        y.RCa("            { type: 'push', label: 'Align Right CTRL + SHIFT + ]', value: 'justifyright' },\r\n");
        y.RCa("            { type: 'push', label: 'Justify', value: 'justifyfull' }\r\n");
        y.RCa("        ]\r\n");
        y.RCa("    },\r\n");
        y.RCa("    { type: 'separator' },\r\n");
        y.RCa("    { group: 'parastyle', label: 'Paragraph Style',\r\n");
        y.RCa("        buttons: [\r\n");
        y.RCa("        { type: 'select', label: 'Normal', value: 'heading', disabled: true,\r\n");
        y.RCa("            menu: [\r\n");
        y.RCa("                { text: 'Normal', value: 'none', checked: true },\r\n");
        y.RCa("                { text: 'Header 1', value: 'h1' },\r\n");
        y.RCa("                { text: 'Header 2', value: 'h2' },\r\n");
        y.RCa("                { text: 'Header 3', value: 'h3' },\r\n");
        y.RCa("                { text: 'Header 4', value: 'h4' },\r\n");
        y.RCa("                { text: 'Header 5', value: 'h5' },\r\n");
        y.RCa("                { text: 'Header 6', value: 'h6' }\r\n");
        y.RCa("            ]\r\n");
        y.RCa("        }\r\n");
        y.RCa("        ]\r\n");
        y.RCa("    },\r\n");
        y.RCa("    { type: 'separator' },\r\n");
        y.RCa("    { group: 'indentlist', label: 'Indent',\r\n");
        y.RCa("        buttons: [\r\n");
        y.RCa("            { type: 'push', label: 'Indent', value: 'indent', disabled: true },\r\n");
        y.RCa("            { type: 'push', label: 'Outdent', value: 'outdent', disabled: true },\r\n");
        y.RCa("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
        y.RCa("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
        y.RCa("        ]\r\n");
        y.RCa("    },\r\n");
        y.RCa("    { type: 'separator' },\r\n");
        y.RCa("    { group: 'insertitem', label: 'Insert Item',\r\n");
        y.RCa("        buttons: [\r\n");
        y.RCa("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
        y.RCa("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
        y.RCa("        ]\r\n");
        y.RCa("    }\r\n");
        y.RCa("]\r\n");
        string z = w + "/html_editor.gif";
        TextBuilder ae = new TextBuilder();
        ae.RCa("<style type='text/css'>\r\n");
        ae.RCa(".yui-skin-sam .yui-toolbar-container .yui-toolbar-" + k +"code span.yui-toolbar-icon {\r\n");
        ae.RCa("    background-image: url( " + z + " );\r\n");
        ae.RCa("    background-position: 0 1px;\r\n");
        ae.RCa("    left: 5px;\r\n");
        ae.RCa("}\r\n");
        ae.RCa(".yui-skin-sam .yui-toolbar-container .yui-button-" +  k + "code-selected span.yui-toolbar-icon {\r\n");
        ae.RCa("    background-image: url( " + z + " );\r\n");
        ae.RCa("    background-position: 0 1px;\r\n");
        ae.RCa("    left: 5px;\r\n");
        ae.RCa("}\r\n");
        ae.RCa("." + k + "-hidden {\r\n");
        ae.RCa("        visibility: hidden;\r\n");
        ae.RCa("        top: -9999px;\r\n");
        ae.RCa("        left: -9999px;\r\n");
        ae.RCa("        position: absolute;\r\n");
        ae.RCa("    }\r\n");
        ae.RCa("textarea {\r\n");
        ae.RCa("        border: 0;\r\n");
        ae.RCa("        margin: 0;\r\n");
        ae.RCa("        padding: 0;\r\n");
        ae.RCa("    }\r\n");
        ae.RCa("</style>\r\n");
        ae.RCa("<div class='yui-skin-sam'>\r\n");
        ae.RCa("<textarea id='" + k + "' name='" + k + "' rows='20' cols='75'>\r\n");
        ae.RCa(n + "\r\n");
        ae.RCa("</textarea>\r\n");
        ae.RCa("</div>\r\n");
        ae.RCa("<script>\r\n");
        ae.RCa("var " + v + " = '';\r\n");
        ae.RCa("(function() {\r\n");
        ae.RCa("    var Dom = YAHOO.util.Dom,\r\n");
        ae.RCa("        Event = YAHOO.util.Event;\r\n");
        ae.RCa("var " + k + "state = 'off';\r\n");
        ae.RCa("    var " + v + "Config = {\r\n");
        ae.RCa("        height: '" + o + "',\r\n");
        ae.RCa("        width: '" + p + "',\r\n");
        ae.RCa("        animate: true,\r\n");
        ae.RCa("        dompath: true,\r\n");
        ae.RCa("        focusAtStart: true,\r\n");
        ae.RCa("        autoHeight: true,\r\n");
        ae.RCa("toolbar: {\r\n");
        if(l.ToLower().Equals("advanced"))
			ae.RCa(y);
        else
			ae.RCa(x);
        ae.RCa("}\r\n");
        ae.RCa("};\r\n");
        if(l.ToLower().Equals("simple"))
			ae.RCa(v + " = new YAHOO.widget.SimpleEditor('" + k + "'," + v + "Config);\r\n");
        else
			ae.RCa(v + " = new YAHOO.widget.Editor('" + k + "', " + v + "Config);\r\n");
        ae.RCa(v + "._defaultToolbar.buttonType = 'advanced';\r\n");
        ae.RCa(v + ".on('toolbarLoaded', function() {\r\n");
        ae.RCa("    var codeConfig = {\r\n");
        ae.RCa("        type: 'push', label: 'Edit HTML Code', value: '" + k + "code'\r\n");
        ae.RCa("    };\r\n");
        if(r.ToLower().Equals("true"))
			ae.RCa("this.toolbar.addButtonToGroup(codeConfig, 'insertitem');\r\n");
        ae.RCa("this.toolbar.on('" + k + "codeClick', function() {\r\n");
        ae.RCa("            var ta = this.get('element'),\r\n");
        ae.RCa("                iframe = this.get('iframe').get('element');\r\n");
        ae.RCa("            if (" + k + "state == 'on') {\r\n");
        ae.RCa("                " + k + "state = 'off';\r\n");
        ae.RCa("                this.toolbar.set('disabled', false);\r\n");
        ae.RCa("                this.setEditorHTML(ta.value);\r\n");
        ae.RCa("                if (!this.browser.ie) {\r\n");
        ae.RCa("                    this._setDesignMode('on');\r\n");
        ae.RCa("                }\r\n");
        ae.RCa("                Dom.removeClass(iframe, '" + k + "-hidden');\r\n");
        ae.RCa("                Dom.addClass(ta, '" + k + "-hidden');\r\n");
        ae.RCa("                this.show();\r\n");
        ae.RCa("                this._focusWindow();\r\n");
        ae.RCa("            } else {\r\n");
        ae.RCa("                " + k + "state = 'on';\r\n");
        ae.RCa("                this.cleanHTML();\r\n");
        ae.RCa("                Dom.addClass(iframe, '" + k + "-hidden');\r\n");
        ae.RCa("                Dom.removeClass(ta, '" + k + "-hidden');\r\n");
        ae.RCa("                this.toolbar.set('disabled', true);\r\n");
        ae.RCa("                this.toolbar.getButtonByValue('" + k + "code').set('disabled', false);\r\n");
        ae.RCa("                this.toolbar.selectButton('" + k + "code');\r\n");
        ae.RCa("                this.dompath.innerHTML = 'Editing HTML Code';\r\n");
        ae.RCa("                this.hide();\r\n");
        ae.RCa("            }\r\n");
        ae.RCa("            return false;\r\n");
        ae.RCa("        }, this, true);\r\n");
        ae.RCa("        this.on('cleanHTML', function(ev) {\r\n");
        ae.RCa("            this.get('element').value = ev.html;\r\n");
        ae.RCa("        }, this, true);\r\n");
        ae.RCa("        this.on('afterRender', function() {\r\n");
        ae.RCa("            var wrapper = this.get('editor_wrapper');\r\n");
        ae.RCa("            wrapper.appendChild(this.get('element'));\r\n");
        ae.RCa("            this.setStyle('width', '100%');\r\n");
        ae.RCa("            this.setStyle('height', '100%');\r\n");
        ae.RCa("            this.setStyle('visibility', '');\r\n");
        ae.RCa("            this.setStyle('top', '');\r\n");
        ae.RCa("            this.setStyle('left', '');\r\n");
        ae.RCa("            this.setStyle('position', '');\r\n");
        ae.RCa("            this.addClass('" + k + "-hidden');\r\n");
        ae.RCa("        }, this, true);\r\n");
        ae.RCa("    }, " + v +", true);\r\n");
        ae.RCa("   " + v + ".render();\r\n");
        ae.RCa("})();\r\n");
        ae.RCa("</script>\r\n");
        return f +     ae.ToString();
		}
		public RichTextEditorRenderer()
		{
		}
    }
}

/*
 * Produces a date input with a calendar button: asset tags, a scoped stylesheet, a script and the
 * markup, all keyed on the id argument. The arguments are id, label, start date, a callback
 * function name and an image directory. In the browser, the YUI Dialog and Calendar are built on
 * the first button click. Selecting a date writes it into the text input with jQuery, hides the
 * dialog and calls the callback. A page-level <id>State variable records whether a date has been
 * set.
 */
using System;

namespace App.Messaging
{
	/** Function for including YUI calendar in UI */
	internal class YuiDatePickerFormatter : ElementFormatterBase
	{
        /**
        * Returns the schema
        */
        public string Describe()
		{
			// The schema lists the inputs in the same positional order that GetValue reads from
			// args.
			return "<mirorel:info title='[rss:attr | yuidatepicker(id[, label][, startdate][, callback][, imgpath])]' desc='Creates a date picker UI element.'><ns prefix=HTML             name=http://schemas.example/formatters/html /><input name='id' desc='Unique Id for the date picker element.' required='true' default=''/><input name='label' desc='The optional label of the date picker element.' default=''/><input name='startdate' desc='The optional initial date value.' default=''/><input name='callback' desc='The optional name of the JavaScript function to call after the date is selected.' default=''/><input name='imgpath' desc='The optional image path of the date picker.' default='.'/><output desc='YUI date picker UI element.'/></mirorel:info>";

		}

        /**
        * Execute the formatter.
        */
        public String GetValue(String[] values, String[] args)
		{
			// Every optional argument defaults to empty except the image directory. It defaults to
			// ".", so the icon resolves to "./calendar.png".
			const String NA = "";
			String id = NA;
			String label = NA;
			String startDate = NA;
			const String clearBody = "clearBody";

			String imageDir = ".";
			String rtn;
			String imgpath;
			String callback = null;

			/*Check arguments*/
			if (args.Length < 1)
			{
				// Every element id and script variable below is formed from the id, so a missing
				// id fails at once.
				throw new MirorelException(StringUtil.GetFormatterName(this), "YuiDatePicker Formatter requires an Id parameter.");
			}

			if (args.Length >= 1)
			{
				id = args[0];
			}
			// Empty label, start date and callback arguments are treated as absent and keep their
			// defaults.
			if (args.Length > 1 && !StringUtil.IsNullOrEmpty(args[1]))
			{
				label = args[1];
			}
			if (args.Length > 2 && !StringUtil.IsNullOrEmpty(args[2]))
			{
				startDate = args[2];
				try
				{
					// The start date is normalised to MM/dd/yyyy with literal slashes, so month 3,
					// day 5 renders as "03/05/" followed by the four-digit year. Any parse or
					// format failure is reported together with the raw argument.
					startDate = StringUtil.FormatDateTime(StringUtil.ToDateTime(startDate), "MM'/'dd'/'yyyy");
				}
				catch (Exception)
				{
					throw new MirorelException(StringUtil.GetFormatterName(this), "YuiDatePicker date parameter is incorrect " + startDate);
				}
			}
			if (args.Length > 3 && !StringUtil.IsNullOrEmpty(args[3]))
			{
				callback = args[3];
			}
			// The image directory is used even when it is empty, in which case the icon path
			// becomes "/calendar.png".
			if (args.Length > 4)
			{
				imageDir = args[4];
			}
			/*Check arguments*/

			imgpath = imageDir + "/calendar.png";

			/*Get necessary imports*/
			rtn = YuiAssetBuilder.BuildResourceTags("/build/fonts/fonts-min.css,/build/button/assets/skins/sam/button.css,/build/container/assets/skins/sam/container.css,/build/calendar/assets/skins/sam/calendar.css", "css");
			// The script tags are appended after the stylesheet tags, in the order listed.
			rtn += YuiAssetBuilder.BuildResourceTags("/build/yahoo-dom-event/yahoo-dom-event.js,/build/dragdrop/dragdrop-min.js,/build/element/element-min.js,/build/button/button-min.js,/build/container/container-min.js,/build/calendar/calendar-min.js", "javascript");
			// jQuery is included because the select handler writes the chosen date with
			// $(...).val().
			rtn += YuiAssetBuilder.BuildResourceTags("jquery", "jquery");
			// The clearBody block sets the yui-skin-sam class on the body once the DOM is ready,
			// matching the sam skin stylesheets loaded above.
			rtn += YuiAssetBuilder.BuildResourceTags(clearBody, clearBody);

			/*Remove borders and padding/overflow as necessary, since we're using a Dialog (overrides)*/

			TextBuilder getHTMLString = new TextBuilder();
			getHTMLString.Append("<style type='text/css'>\r\n");

			getHTMLString.Append("/* Clear calendar's float, using dialog inbuilt form element */\r\n");
			// Dialog rules are prefixed with "#<id>container", the dialog's element id, so several
			// pickers on one page keep separate rules. The .datefield rules further down are
			// shared by all of them.
			getHTMLString.Append("#" + id + "container .bd form {\r\n");
			getHTMLString.Append("  clear:left;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append("/* Have calendar squeeze upto bd bounding box */\r\n");
			getHTMLString.Append("#" + id + "container .bd {\r\n");
			getHTMLString.Append("    padding:0;\r\n");
			getHTMLString.Append("}");

			getHTMLString.Append("#" + id + "container .hd {\r\n");
			getHTMLString.Append("    text-align:left;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append("/* Center buttons in the footer */\r\n");
			getHTMLString.Append("#" + id + "container .ft .button-group {\r\n");
			getHTMLString.Append("    text-align:center;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append("/* Prevent border-collapse:collapse from bleeding through in IE6, IE7 */\r\n");
			getHTMLString.Append("#" + id + "container_c.yui-overlay-hidden table {\r\n");
			getHTMLString.Append("    *display:none;\r\n"); /*IE6, IE7 overrides */
			getHTMLString.Append("}\r\n");

			getHTMLString.Append("/* Remove calendar's border and set padding in ems instead of px, so we can specify an width in ems for the container */\r\n");
			// "#<id>cal" is the calendar's div, which exists only after the script below sets the
			// dialog body.
			getHTMLString.Append("#" + id + "cal {\r\n");
			getHTMLString.Append("    border:none;\r\n");
			getHTMLString.Append("    padding:1em;\r\n");
			getHTMLString.Append("}\r\n");

			/*Datefield look/feel*/
			getHTMLString.Append("/* Datefield look/feel */\r\n");
			getHTMLString.Append(".datefield {\r\n");
			getHTMLString.Append("    position:relative;\r\n");
			getHTMLString.Append("    left:10px;\r\n");
			getHTMLString.Append("    white-space:nowrap;\r\n");
			getHTMLString.Append("    padding:5px;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append(".datefield input,\r\n");
			getHTMLString.Append(".datefield button,\r\n");
			getHTMLString.Append(".datefield label  {\r\n");
			getHTMLString.Append("    vertical-align:middle;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append(".datefield label  {\r\n");
			getHTMLString.Append("    font-weight:bold;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append(".datefield button  {\r\n");
			getHTMLString.Append("    padding:0 5px 0 5px;\r\n");
			getHTMLString.Append("    margin-left:2px;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append(".datefield button img {\r\n");
			getHTMLString.Append("    padding:0;\r\n");
			getHTMLString.Append("    margin:0;\r\n");
			getHTMLString.Append("    vertical-align:middle;\r\n");
			getHTMLString.Append("}\r\n");

			getHTMLString.Append("</style>\r\n");

			getHTMLString.Append("<script type='text/javascript'>\r\n");
			// The state flag starts as 'set' only when a usable start date was given, and the
			// select handler sets it to 'set' later. It is declared at page level, outside the
			// onDOMReady function.
			if (startDate != "" && startDate != null)
			{
				getHTMLString.Append("var " + id + "State = 'set';\r\n");
			}
			else
			{
				getHTMLString.Append("var " + id + "State = 'unset';\r\n");
			}

			getHTMLString.Append("YAHOO.util.Event.onDOMReady(function(){\r\n");
			getHTMLString.Append("    var Event = YAHOO.util.Event,\r\n");
			getHTMLString.Append("        Dom = YAHOO.util.Dom,\r\n");
			getHTMLString.Append("        " + id + "dialog,\r\n");
			getHTMLString.Append("        " + id + "calendar;\r\n");

			// Everything hangs off the button "<id>show" rendered at the end. For id "from" that
			// is fromshow, with fromdate for the input, fromcontainer for the dialog and fromcal
			// for the calendar.
			getHTMLString.Append("    var " + id + "showBtn = Dom.get('" + id + "show');\r\n");
			getHTMLString.Append("    Event.on(" + id + "showBtn, 'click', function() {\r\n");
			getHTMLString.Append("       // Lazy Dialog Creation - Wait to create the Dialog, and setup document click listeners, until the first time the button is clicked.\r\n");
			// The dialog and its document-wide click listener are created only on the first click,
			// guarded by the still-undefined <id>dialog variable.
			getHTMLString.Append("       if (!" + id + "dialog) {\r\n");

			getHTMLString.Append("           // Hide Calendar if we click anywhere in the document other than the calendar\r\n");
			getHTMLString.Append("           Event.on(document, 'click', function(e) {\r\n");
			getHTMLString.Append("               var " + id + "el = Event.getTarget(e);\r\n");
			getHTMLString.Append("               var " + id + "dialogEl = " + id + "dialog.element;\r\n");
			// The outside-click test hides the dialog unless the click target is the dialog, the
			// show button, or something inside either of them.
			getHTMLString.Append("               if (" + id + "el != " + id + "dialogEl && !Dom.isAncestor(" + id + "dialogEl, " + id + "el) && " + id + "el != " + id + "showBtn && !Dom.isAncestor(" + id + "showBtn, " + id + "el)) {\r\n");
			getHTMLString.Append("                   " + id + "dialog.hide();\r\n");
			getHTMLString.Append("               }\r\n");
			getHTMLString.Append("           });\r\n");

			// Reset moves the calendar page to the first selected date, or to today when nothing
			// is selected, and then re-renders.
			getHTMLString.Append("           function " + id + "resetHandler() {\r\n");
			getHTMLString.Append("               // Reset the current calendar page to the select date, or\r\n");
			getHTMLString.Append("               // to today if nothing is selected.\r\n");
			getHTMLString.Append("               var " + id + "selDates = " + id + "calendar.getSelectedDates();\r\n");
			getHTMLString.Append("               var " + id + "resetDate;\r\n");

			getHTMLString.Append("               if (" + id + "selDates.length > 0) {\r\n");
			getHTMLString.Append("                   " + id + "resetDate = " + id + "selDates[0];\r\n");
			getHTMLString.Append("               } else {\r\n");
			getHTMLString.Append("                   " + id + "resetDate = " + id + "calendar.today;\r\n");
			getHTMLString.Append("               }\r\n");

			getHTMLString.Append("              " + id + "calendar.cfg.setProperty('pagedate', " + id + "resetDate);\r\n");
			getHTMLString.Append("              " + id + "calendar.render();\r\n");
			getHTMLString.Append("           }\r\n");

			getHTMLString.Append("            function " + id + "closeHandler() {\r\n");
			getHTMLString.Append("                " + id + "dialog.hide();\r\n");
			getHTMLString.Append("            }\r\n");

			getHTMLString.Append("            " + id + "dialog = new YAHOO.widget.Dialog('" + id + "container', {\r\n");
			getHTMLString.Append("                    visible:false,\r\n");
			// The context setting aligns the dialog's top-left corner with the show button's
			// bottom-left corner, so the dialog opens below the button.
			getHTMLString.Append("                    context:['" + id + "show', 'tl', 'bl'],\r\n");
			getHTMLString.Append("                    buttons:[ {text:'Reset', handler: " + id + "resetHandler, isDefault:true}, {text:'Close', handler: " + id + "closeHandler}],\r\n");
			getHTMLString.Append("                    draggable:false,\r\n");
			getHTMLString.Append("                    close:true\r\n");
			getHTMLString.Append("                });\r\n");
			getHTMLString.Append("" + id + "dialog.setHeader('Pick A Date');\r\n");
			// The dialog body creates the <id>cal div, so this block must run before the calendar
			// is constructed on that div below.
			getHTMLString.Append("" + id + "dialog.setBody('<div id=\"" + id + "cal\"></div>');\r\n");

			getHTMLString.Append("" + id + "dialog.render(document.body);\r\n");

			getHTMLString.Append("                " + id + "dialog.showEvent.subscribe(function() {\r\n");
			getHTMLString.Append("                    if (YAHOO.env.ua.ie) {\r\n");
			getHTMLString.Append("                        // Since we're hiding the table using yui-overlay-hidden, we\r\n");
			getHTMLString.Append("                        // want to let the dialog know that the content size has changed, when\r\n");
			getHTMLString.Append("                        // shown\r\n");
			// Under IE the dialog is told that its content changed each time it is shown, which
			// goes with the table-hiding rule in the stylesheet.
			getHTMLString.Append("                        " + id + "dialog.fireEvent('changeContent');\r\n");
			getHTMLString.Append("                    }\r\n");
			getHTMLString.Append("                });\r\n");
			getHTMLString.Append("            }\r\n");

			getHTMLString.Append("            // Lazy Calendar Creation - Wait to create the Calendar until the first time the button is clicked.\r\n");
			// The calendar is also created lazily, in the same click handler and after the dialog
			// exists.
			getHTMLString.Append("            if (!" + id + "calendar) {\r\n");

			getHTMLString.Append("                " + id + "calendar = new YAHOO.widget.Calendar('" + id + "cal', {\r\n");
			getHTMLString.Append("                    iframe:false,          // Turn iframe off, since container has iframe support.\r\n");
			getHTMLString.Append("                    hide_blank_weeks:true  // Enable, to demonstrate how we handle changing height, using changeContent\r\n");
			getHTMLString.Append("                });\r\n");
			getHTMLString.Append("                " + id + "calendar.render();\r\n");

			getHTMLString.Append("                " + id + "calendar.selectEvent.subscribe(function(p_sType, p_aArgs) {\r\n");
			getHTMLString.Append("                    " + id + "State = 'set';\r\n");
			getHTMLString.Append("                        var aDate, nMonth, nDay, nYear;\r\n");

			getHTMLString.Append("                        if (p_aArgs) {\r\n");
			// As indexed here, the selected date arrives as [year, month, day]. The input is
			// filled as month/day/year without zero padding, so month 3, day 5 gives "3/5/" plus
			// the year, unlike the padded start date.
			getHTMLString.Append("                            aDate = p_aArgs[0][0];\r\n");
			getHTMLString.Append("                            nMonth = aDate[1];\r\n");
			getHTMLString.Append("                            nDay = aDate[2];\r\n");
			getHTMLString.Append("                            nYear = aDate[0];\r\n");

			getHTMLString.Append("                            //tButton.set('label', (nMonth + '/' + nDay + '/' + nYear));\r\n");

			getHTMLString.Append("                            // Sync the Calendar instance's selected date with the date form fields\r\n");
			getHTMLString.Append("                           // Dom.get('" + id + "date').value = nMonth + '/' + nDay + '/' + nYear;\r\n");
			getHTMLString.Append("                            $('#" + id + "date').val(nMonth + '/' + nDay + '/' + nYear);\r\n");
			getHTMLString.Append("                            " + id + "State = 'set';\r\n");
			getHTMLString.Append("                        }\r\n");
			getHTMLString.Append("                    " + id + "dialog.hide();\r\n");
			// A configured callback is called with no arguments after the dialog hides.
			if (!StringUtil.IsNullOrEmpty(callback))
			{
				getHTMLString.Append("" + callback + "();\r\n");
			}
			getHTMLString.Append("                });\r\n");

			getHTMLString.Append("                " + id + "calendar.renderEvent.subscribe(function() {\r\n");
			getHTMLString.Append("                    // Tell Dialog it's contents have changed, which allows\r\n");
			getHTMLString.Append("                    // container to redraw the underlay (for IE6/Safari2)\r\n");
			// Every calendar render fires changeContent, so the dialog adjusts to the calendar's
			// height, which varies when blank weeks are hidden.
			getHTMLString.Append("                    " + id + "dialog.fireEvent('changeContent');\r\n");
			getHTMLString.Append("                });\r\n");

			getHTMLString.Append("            }\r\n");

			// On every click the calendar pages to the selected date before it is shown, so
			// reopening returns to the last pick.
			getHTMLString.Append("            var " + id + "seldate = " + id + "calendar.getSelectedDates();\r\n");
			getHTMLString.Append("            if (" + id + "seldate.length > 0) {\r\n");
			getHTMLString.Append("                // Set the pagedate to show the selected date if it exists\r\n");
			getHTMLString.Append("                " + id + "calendar.cfg.setProperty('pagedate', " + id + "seldate[0]);\r\n");
			getHTMLString.Append("                " + id + "calendar.render();\r\n");
			getHTMLString.Append("            }\r\n");


			getHTMLString.Append("            " + id + "dialog.show();\r\n");

			getHTMLString.Append("        });\r\n");

			getHTMLString.Append("    });\r\n");

			getHTMLString.Append("</script>\r\n");

			getHTMLString.Append("<div class='" + id + "box'>\r\n");

			getHTMLString.Append("   <div class='datefield'>\r\n");

			// The input gets the normalised start date as its initial value and the label text as
			// given. Both are written into the markup unchanged.
			getHTMLString.Append("      <label for='" + id + "date'>" + label + " </label><input type='text' id='" + id + "date' name='" + id + "date' value='" + startDate + "' />\r\n");

			getHTMLString.Append("\t\t\t\t\t\t<button class='" + id + "button' type='button' id='" + id + "show' title='Show Calendar'>\r\n");
			// The icon comes from imgpath, which is the image directory joined with
			// "/calendar.png".
			getHTMLString.Append("\t\t\t\t\t\t\t<img src='" + imgpath + "' width='25' height='19' alt='Calendar' >\r\n");
			getHTMLString.Append("\t\t\t\t\t\t</button>\r\n");
			getHTMLString.Append("   </div>\r\n");

			getHTMLString.Append("</div>\r\n");
			/*Get HTML string*/

			return rtn + getHTMLString.ToString();
		}
    }
}

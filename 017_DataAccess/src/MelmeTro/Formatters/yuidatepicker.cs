/*
 * Builds the HTML and JavaScript for a read-only text input that opens a YUI calendar popup.
 * Format reads the parameters, normalizes the end date on the server, and prepends YUI script
 * includes to the generated markup. Some handlers read the calendar through the input's yahooCal
 * property, which the immediately-invoked block assigns, and others use the _cal_<id> property it
 * sets next to it. Element ids and global script names are all derived from the id parameter, so
 * the same id ties the input, the container div and the handlers together.
 */
using System;
using System.Text;

using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace MelmeTro.Formatters {

	/// <summary>
	/// Formatter that emits a date-picker widget; implements Info and Format from MIRORELFormatter.
	/// </summary>
	public class yuidatepicker: MIRORELFormatter {
		public string Info() {
			return "button json string yuicalendar username start end end_toc end_inventory";
		}

		private static string JsString(string s) {
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s) {
				// Characters below space are the control characters, and U+2028/U+2029 end a line
				// inside JavaScript string literals.
				if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Reads the parameters by position: 0 id, 1 minimum date, 2 maximum date, 3 name of a
		/// script function called on focus, 4 name of a script function called when unload cleanup
		/// fails. Returns the script includes followed by the widget markup.
		/// </summary>
		public string Format(String[] value, String[] param) {
	    string id = "";
	    string start = "";
	    string end = "";
	    string username = "";
	    string applive = "";
	    string appliveCall = null;
	    // An empty parameter array is rejected; every later index is guarded by a length check, so
	    // trailing parameters are optional.
	    if (param.Length < 1)
		    throw new MIRORELException(Utilities.GetClassName(this), "Value is missing.");
	    if (param.Length > 0) 
		    id = param[0];
	    if (param.Length > 1)
		    if (!Utilities.IsNullOrEmpty(param[1])) 
			    start = param[1];
	    if (param.Length > 2)
		    if (!Utilities.IsNullOrEmpty(param[2])) {
			    end = param[2];
			    // The end date is reparsed and rewritten as Y-m-d, so the calendar's maxdate
			    // always gets one format; an unparsable value fails the whole call with the
			    // offending text in the message.
			    try {
				    DateTime date = Utilities.ParseDate(end);
				    end = Utilities.FormatDate(date, "Y-m-d");
			    } catch (Exception) {
				    throw new MIRORELException(Utilities.GetClassName(this), "Cannot parse date: " + end);
			    }
		    }
	    if (param.Length > 3)
		    if (!Utilities.IsNullOrEmpty(param[3])) 
			    username = param[3];
	    if (param.Length > 4) {
		    applive = param[4];
		    // In C#, concatenating a null string yields an empty string, so without a fifth
		    // parameter the unload catch block below is emitted empty.
		    appliveCall = applive + "(e);";
	    }
	    // Four GetScripts calls, each taking a pair of asset names, produce the includes placed
	    // ahead of the widget markup.
	    string ret = yuicore.GetScripts("yui-skin-sam", "calendar-min");
	    ret += yuicore.GetScripts("calendar/assets/skins/sam/calendar", "yahoo-dom-event-combo") + yuicore.GetScripts("datatable-min", "element-beta-min") + yuicore.GetScripts("JSON-min", "yahoo-min");
		ByteBuffer html = new ByteBuffer();
		html.Append("<table cellspacing='0' cellpadding='0' border='0'><tr>");
		html.Append("<td>");
		// The input is readOnly, so users change the value through the calendar rather than by
		// typing.
		html.Append("<input type='text' style='border-bottom: solid 1px lightgray' id='"+id+"' size='8' readOnly/>");
		html.Append("</td><td>");
		html.Append("<label style=\"cursor: pointer;\">&#160;&#160;<img style='border: 0px' src=\"/images/cal_arrow.gif\"/>&#160;&#160;</label>");
		html.Append("</td></tr></table> ");
		// Hidden, absolutely positioned container that the calendar renders into; its id is the
		// input id plus -cal.
		html.Append("<div style='display:none;z-index:6000; position: absolute' id='"+id+"-cal'>");
		html.Append("</div>");
		html.Append("<script type='text/javascript' language='javascript'>");
		// The selection handler writes year-month-day without zero padding, e.g. 2024-3-5, then
		// hides the calendar.
		html.Append("function "+id+"_cal_select_handler(type,args,obj) {");
		html.Append("	var dates = args[0]; ");
		html.Append("	var date = dates[0]; ");
		html.Append("	var year = date[0], month = date[1], day = date[2]; ");
		html.Append("	var txtDate = document.getElementById(\""+id+"\"); ");
		html.Append("	txtDate.value = year + \"-\" + month + \"-\" + day; ");
		html.Append("	this.hide(); ");
		html.Append("} ");
		html.Append("yuiRegisterOnload(\""+id+"\", function() {");
		// Normalizes a y-m-d string through a Date object, so an overflowing day rolls over, e.g.
		// 2024-02-30 becomes 2024-03-01, then zero-pads month and day.
		html.Append("	var injectDate = function(id, date) {");
		html.Append("		var _cal = $(id).yahooCal;");
		html.Append("		var t = date.split('-');");
		html.Append("		var p = $('"+id+"');");
		html.Append("		var y = parseInt(t[0]);");
		html.Append("		var m = parseInt(t[1]);");
		html.Append("		var d = parseInt(t[2]);");
		html.Append("		var current = new Date(y,m-1,d);");
		html.Append("		y = current.getFullYear();");
		html.Append("		m = current.getMonth()+1;");
		html.Append("		d = current.getDate();");
		html.Append("		m = ''+m;");
		html.Append("		if (m.length < 2) m = '0'+m;");
		html.Append("		d = ''+d;");
		html.Append("		if (d.length < 2) d = '0'+d;");
		html.Append("		p.value = y + '-' + m + '-' + d;");
		html.Append("		p.oldvalue = p.value;");
		html.Append("		_cal.cfg.setProperty(\"pagedate\", y+'-'+m, false);");
		html.Append("		_cal.cfg.setProperty(\"selected\", p.value, false);");
		html.Append("		_cal.render();");
		// Optional per-input callback, invoked only when something has attached _ondateselect to
		// the input.
		html.Append("		if (p._ondateselect) p._ondateselect(p.value);");
		html.Append("	};");
		// Resynchronizes the calendar page and selection with the target's current text; any error
		// from a malformed value is swallowed.
		html.Append("	var injectKeyUp = function(id,e) {");
		html.Append("		var _cal = YAHOO.util.Dom.get(id).yahooCal;");
		html.Append("		try {");
		html.Append("			var target = (window.event) ? window.event.srcElement : e.target;");
		html.Append("			_cal.cfg.setProperty('pagedate', target.value, false);");
		html.Append("			_cal.cfg.setProperty('selected', target.value, false);");
		html.Append("			_cal.render();");
		html.Append("		} catch (e) {}");
		html.Append("	};");
		// Document-wide keyup; only the Escape key (code 27) triggers resynchronization.
		html.Append("	YAHOO.util.Event.addListener(document, 'keyup', function(e) { if (e.keyCode == 27) injectKeyUp(e.target.id, e); });");
		// Document-wide change listener, filtered so only this input's changes are normalized.
		html.Append("	YAHOO.util.Event.addListener(document, 'change', function(e) { if (e.target.id == '"+id+"') injectDate(e.target.id, e.target.value); });");
		if (!Utilities.IsNullOrEmpty(start))
			html.Append("	$('"+id+"').yahooCal.cfg.setProperty('mindate', '"+JsString(start)+"', false);");
		// With no end date the maximum is cleared with null; otherwise the normalized Y-m-d value
		// is used.
		if (end == "" || end == null)
			html.Append("	$('"+id+"').yahooCal.cfg.setProperty('maxdate', null, false); $('"+id+"').yahooCal.render();");
		else
			html.Append("	$('"+id+"').yahooCal.cfg.setProperty('maxdate', '"+end+"', false); $('"+id+"').yahooCal.render();");
		html.Append("});");
		html.Append("");
		html.Append("(function() {");
		html.Append("	var b = $('"+id+"');");
		// Calendar element id is <id>-cal_<id>, rendered inside the <id>-cal container.
		html.Append("	b._cal_"+id+" = new YAHOO.widget.Calendar(");
		html.Append("		\""+id+"-cal_"+id+"\", ");
		html.Append("		\""+id+"-cal\", { ");
		html.Append("			navigator:true, close:true, iframe: true, TITLE: \"Select date\" });");
		html.Append("	b._cal_"+id+".cfg.setProperty(\"LOCALE_WEEKDAYS\", \"2char\");");
		html.Append("	b.oldvalue = b.value;");
		html.Append("	var _clv = b.id;");
		html.Append("	b._cal_"+id+".cfg.setProperty(\"close\",true);");
		html.Append("	b._cal_"+id+".selectEvent.subscribe("+id+"_cal_select_handler);");
		// Shifts the first-weekday value down by one when it is positive, e.g. 2 becomes 1 and 0
		// stays 0, then publishes the calendar as yahooCal for the other handlers.
		html.Append("	var _fdw = parseInt(b._cal_"+id+"._fdw) > 0 ? (b._cal_"+id+"._fdw-1) : b._cal_"+id+"._fdw;"
			+ " b._cal_"+id+".cfg.setProperty(\"START_WEEKDAY\", _fdw);"
			+ " b._cal_"+id+".valid_dates = [false, false];"
			+ " b._cal_"+id+".render();"
			+ " b.yahooCal = b._cal_"+id+";"
			+ " YAHOO.util.Event.addListener(\""+id+"\", \"click\", function() { b.yahooCal.show(); });");
		html.Append("	YAHOO.util.Event.addListener('"+id+"', 'click', function() {  ");
		html.Append("		var mindate, maxdate; ");
		html.Append("		mindate = maxdate = this.value; ");
		// The first seven characters of a y-m-d value, e.g. 2024-03, set the displayed month.
		html.Append("		this._cal_"+id+".cfg.setProperty('pagedate', this.value.substring(0,7),false); ");
		// An empty input clears both date and selection instead of passing an empty string to the
		// calendar.
		html.Append("		if (mindate == '') ");
		html.Append("			mindate = maxdate = undefined; ");
		html.Append("		this._cal_"+id+".cfg.setProperty('date', mindate, false); this._cal_"+id+".cfg.setProperty('selected', maxdate, false); ");
		html.Append("		this._cal_"+id+".render(); ");
		html.Append("		this._cal_"+id+".select(this.value); ");
		html.Append("		this._cal_"+id+".render(); this._cal_"+id+".show(); ");
		html.Append("	}, b, true);");
		// Typing in the input hides the popup.
		html.Append("	YAHOO.util.Event.addListener('"+id+"', 'keyup', function() { b._cal_"+id+".hide(); }, b, true);");
		html.Append("	b.onblur = function() {");
		html.Append("		b._cal_"+id+".select(b.value); b._cal_"+id+".render(); ");
		html.Append("		$('"+id+"').style.borderColor = 'white';");
		html.Append("	};");
		// The extra positioning, scroll-to-blur and loading panel are set up only when an element
		// named <id>_rbListBox exists on the page.
		html.Append("	var _rb = document.getElementById('"+id+"_rbListBox');");
		html.Append("	var dom = new YAHOO.util.Element(document.getElementById('"+id+"'));");
		html.Append("	if (_rb != null) {");
		html.Append("		document.getElementById('"+id+"-cal_"+id+"').style.position = 'absolute';");
		html.Append("		var _x = dom.getXY();");
		html.Append("		document.getElementById('"+id+"-cal').style.left = _x[0] + 'px';");
		html.Append("		document.getElementById('"+id+"-cal_"+id+"').style.paddingTop = '0px';");
		html.Append("		_rb.onscroll = function() {");
		html.Append("			b.blur();");
		html.Append("		};");
		// The panel is stored in a global named after the id, which the blur and unload handlers
		// test.
		html.Append(id+"loadingPanel = null;");
		html.Append(id+"loadingPanel = new YAHOO.widget.Panel(\""+id+"_rbListBox\", {zIndex : 1000});");
		html.Append(id+"loadingPanel.render();");
		html.Append("		YAHOO.util.Dom.addClass('"+id+"-cal', 'yui-calendar');");
		html.Append("	}");
		html.Append("	b._value = b.value;");
		// Replaces the body's mousemove handler; it acts only while the pointer is over this input
		// and blurs it once the pointer coordinates exceed the viewport size.
		html.Append("	document.body.onmousemove = function(e) {");
		html.Append("		var _event = e ? e : window.event;");
		html.Append("		if (YAHOO.util.Event.getTarget(_event) != $('"+id+"')) return;");
		html.Append("		var _mx = YAHOO.util.Event.getPageX(_event);");
		html.Append("		var _my = YAHOO.util.Event.getPageY(_event);");
		html.Append("		var winWidth = YAHOO.util.Dom.getViewportWidth();");
		html.Append("		var winHeight = YAHOO.util.Dom.getViewportHeight();");
		html.Append("		if (_mx > winWidth || _my > winHeight) $('"+id+"').blur();");
		html.Append("		document.getElementById('"+id+"-cal_"+id+"').style.borderColor = \"#C5E3FF\";");
		html.Append("	};");
		// Clicks on the input itself are ignored; clicks outside the calendar container hide the
		// popup.
		html.Append("	YAHOO.util.Event.addListener(document,'click',function(e) {");
		html.Append("		var target = YAHOO.util.Event.getTarget(e);");
		html.Append("		var annot = document.getElementById('"+id+"_rbListBox');");
		html.Append("		if (target.id == '"+id+"') return;");
		html.Append("		var cal = YAHOO.util.Dom.get('"+id+"-cal');");
		html.Append("		if (annot != null) annot.style.removeProperty('overflow');");
		html.Append("		if (cal != null && !YAHOO.util.Dom.isAncestor(cal, target))");
		html.Append("			b.yahooCal.hide();");
		html.Append("	});");
		html.Append("})();");
		html.Append("");
		// On focus, positions the container just below the input: top is input Y plus its height
		// plus 8, e.g. Y 100 and height 20 give 128px.
		html.Append("var injectFocus = function(e) {");
		html.Append("	var target = (window.event) ? window.event.srcElement : e.target;");
		html.Append("	var _cal = $('"+id+"').yahooCal;");
		html.Append("	if (target.id != '"+id+"') return;");
		html.Append("	var yuiElem = new YAHOO.util.Element('"+id+"');");
		html.Append("	var height = yuiElem.get('offsetHeight') || yuiElem.get('clientHeight');");
		html.Append("	var _container = document.getElementById('"+id+"-cal');");
		// The fourth parameter is emitted verbatim as a function name and called with the input's
		// current value.
		if (!Utilities.IsNullOrEmpty(username))
			html.Append(username+"(target.value);");
		html.Append("	_cal.show();");
		html.Append("	document.getElementById('"+id+"-cal').style.left = yuiElem.getX() + 'px';");
		html.Append("	_container.style.top = parseInt(yuiElem.getY() + height + 8) + 'px';");
		html.Append("};");
		html.Append("YAHOO.util.Event.addListener('"+id+"', 'focus', injectFocus);");
		html.Append("");
		// On blur, hides the loading panel if one was created and resets the border colour.
		html.Append("var injectBlur = function(e) {");
		html.Append("	if ("+id+"loadingPanel) "+id+"loadingPanel.hide();");
		html.Append("	$('"+id+"').style.borderColor = 'white';");
		html.Append("};");
		html.Append("YAHOO.util.Event.addListener('"+id+"', 'blur', injectBlur, $('"+id+"'), true);");
		html.Append("var _w = '"+id+"-cal';");
		html.Append("");
		// On unload, removes the calendar container from the DOM and, when a panel exists, resets
		// the limits and destroys the calendar and panel.
		html.Append("registerOnUnload(\""+id+"\", function() {");
		html.Append("	if ($(_w)) {");
		html.Append("		$(_w).parentNode.removeChild($(_w));");
		html.Append("	}");
		html.Append("	if ("+id+"loadingPanel) {");
		html.Append("		try {");
		html.Append("			$('"+id+"').yahooCal.cfg.setProperty('mindate', '"+JsString(start)+"', false); "+id+"loadingPanel.hide(); $('"+id+"').yahooCal.cfg.setProperty('maxdate', '"+end+"', false);");
		html.Append("			$('"+id+"').yahooCal.destroy(); "+id+"loadingPanel.destroy();");
		// The fifth parameter's function, if given, receives the exception from the cleanup.
		html.Append("		} catch (e) { "+appliveCall+" }");
		html.Append("	}");
		html.Append("});");
		html.Append("</script>");
		// Script includes come first so the YUI objects exist before the inline script runs.
		return ret + html.ToString();
	}
	}
}

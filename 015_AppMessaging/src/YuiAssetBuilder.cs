/*
 * Builds HTML tag strings that load YUI files or jQuery, or add page-wide body styling. The YUI
 * formatters put its output ahead of their own markup.
 */
using System;

namespace App.Messaging
{
	/** Function for including YUI script and css files in UI */
	internal class YuiAssetBuilder
	{
		/**
		* Get the yui import script/css/clearBody import strings
		*/
		public static String BuildResourceTags(String yuiFile, String type)
		{
			// Each comma-separated entry yields one tag, and the tags are appended in list order.
			String[] files = StringHelper.Split(yuiFile, ",");
			String result = "";
			// Script and stylesheet URLs join the host, this version segment and the entry
			// directly, so every entry must begin with "/".
			const String yuiVersion = "2.8.0r4";

			const int Unset = -1;
			int state = Unset;
			foreach (String inYuiFile in files)
			{
				if (state == Unset)
				{
					// The type is lowercased, which is why callers passing "clearBody" reach the
					// clearbody branch. Unknown types add nothing.
					if ((type = type.ToLower()).Equals("javascript"))
					{
						result = result + "<script type='text/javascript' src='http://yui.yahooapis.com/" + yuiVersion + inYuiFile + "'></script>\r\n";
					}
					else if (type.Equals("css"))
					{
						result = result + "<link rel='stylesheet' type='text/css' href='http://yui.yahooapis.com/" + yuiVersion + inYuiFile + "'/>\r\n";
					}
					else if (type.Equals("clearbody"))
					{
						// For clearbody and jquery the entry text is not used, so callers pass one
						// placeholder entry to get exactly one copy of the block.
						result = result + "<script>YAHOO.util.Event.onDOMReady(function(){  document.body.className = 'yui-skin-sam';});</script>" + "<style type='text/css'>" + "   body {" + "    margin:0;" + "    padding:0;" + "  }" + "  .yui-dt table { width:100%;}" + "</style>";
					}
					else if (type.Equals("jquery"))
					{
						result = result + "<script type='text/javascript' src='http://ajax.googleapis.com/ajax/libs/jquery/1.4/jquery.min.js'></script>";
					}
				}
			}

			return result;
		}
    }
}

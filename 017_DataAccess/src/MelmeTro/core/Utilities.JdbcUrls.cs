using System;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	public partial class Utilities
    {
		/// <summary>
		/// This function translates the slashes in a given string to comply with the current OS.
		/// </summary>
		/// <param name="uri">string that contains the uri to be analized.</param>
		/// <returns>uri equivalent to the parameter but with the slashes for the current OS.</returns>
		public static String NormalizeUriSeparator(string uri)
		{
			String proto = null;
			char uriSep='/';
			int index = 0;
			if(IsNullOrEmpty(uri))
			{
				return uri;
			}

			// Text with no ":/" or ":\" is taken as a relative path or plain name and returned as
			// is.
			if(uri.ToUpper().IndexOf(":/")==-1 && uri.ToUpper().IndexOf(":\\")==-1)
			{
				return uri;
			}

			int prIndex;
			if ((prIndex = uri.IndexOf(":/")) > 0)
			{
				index = prIndex + 3;
				proto = MelmeTro.core.j2cs.Converter.GetSubstring(uri, 0, index);
				if(!EqualIgnoreCase("file://", proto))
				{
					return uri;
				}
			}

			ByteBuffer t = new ByteBuffer(uri.Length);
			if(proto != null)
				t.Append(proto);

			if(JavaFile.separator.Equals("\\"))
			{
				uriSep = '\\';
			}

			for(; index < uri.Length; index++)
			{
				char current = uri[index];
				// Only the slash kind opposite to uriSep is replaced, so a drive path such as
				// "C:/a\b" ends up with a single separator style.
				if((current == '/' || current == '\\') && current != uriSep)
				{
					t.Append(uriSep);
				}
				else
				{
					t.Append(current);
				}
			}

			return t.ToString();
		}

		public static String MapPath(String path){
			
			String pathTemp = null;
			
			if(path != null && path.Length > 0)
			{
				path = SpecialFolders.Resolve(path);

				// The tilde check runs after special-folder resolution, and a null from
				// ReflectionMapPath keeps the resolved path.
				if(path[0] == '~')
				{
					pathTemp =  ReflectionMapPath(path);
					if(pathTemp != null){
						path = pathTemp;
					}
				}
			}

			return path;
		}

		/// <summary>
		/// This method connverts JDBC Url to a data source specific connection string 
		///  depending upon the pattern as in pattern parameter
		/// </summary>
		public static String ConvertJDBCUrlToConnectionString(String url, String pattern)
		{
			// Upper-casing the whole URL means the database name and all values come back
			// upper-case.
			url = url.ToUpper();
			String connStr = url.StartsWith("//") ? MelmeTro.core.j2cs.Converter.GetSubstring(url, 2) : url;
			String dataBase = connStr;

			int hostPos = connStr.IndexOf("//");
			int serverPos = connStr.IndexOf("@");
			int portPos = connStr.IndexOf(":");
			int dbPos = connStr.IndexOf("/");

			// pos is false only when "//" remains and no '@', ':' or '/' comes before it; then the
			// whole upper-cased text is returned as the database.
			bool pos = hostPos <= -1
				|| (serverPos > -1 && serverPos < hostPos)
				|| (portPos > -1 && portPos < hostPos)
				|| (dbPos > -1 && dbPos < hostPos);

			ByteBuffer strBuffer = null;

			if(pos){
				int index = connStr.IndexOf("/");
				if(index > -1){
					// Example: "//HOST:1521/DB" is stripped to "HOST:1521/DB", so the database is
					// "DB" and "HOST:1521" goes to BuildParameterString.
					dataBase = MelmeTro.core.j2cs.Converter.GetSubstring(connStr, index + 1, connStr.Length);
					strBuffer = BuildParameterString(MelmeTro.core.j2cs.Converter.GetSubstring(connStr, 0, index), pattern);
				}else{
					dataBase = "";
					strBuffer = BuildParameterString(connStr, pattern);
				}
			}

			if(strBuffer != null){
				return strBuffer.ToString() + dataBase;
			}

			return dataBase;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="a">strings separated by ;</param>
		/// <param name="b"></param>
		/// <returns></returns>
		private static ByteBuffer BuildParameterString(String a, string b)
		{

			ByteBuffer temp = new ByteBuffer();

			string url = null;
			int index = a.IndexOf("?");

			if(index > -1){
				url = MelmeTro.core.j2cs.Converter.GetSubstring(a, index + 1);
				a = MelmeTro.core.j2cs.Converter.GetSubstring(a, 0, index);
			}

			// With an empty pattern, query parameters are dropped too.
			if(IsNullOrEmpty(b)){
				return temp;
			}

			String[] patterns = ParseKeyValuePair(b);
			String[] vals = ParseKeyValuePair(a);
			
			for(int index1 = 0 ; index1 < patterns.Length ; index1++){


				// Both arrays always have three slots from ParseKeyValuePair, so the index lines
				// up pattern slot and value slot.
				if(IsNullOrEmpty( patterns[index1]) || IsNullOrEmpty(vals[index1])){
					continue;
				}
				String currPattern = patterns[index1];

				if(!currPattern.StartsWith("?") || !currPattern.EndsWith(";")){
					continue;
				}

				// For pattern "?server;" and value "HOST" this appends "SERVER=HOST;", because the
				// pattern was upper-cased too.
				temp.Append(MelmeTro.core.j2cs.Converter.GetSubstring(currPattern, 1, currPattern.Length - 1)
						+ '=' + vals[index1] + ';');
			}

			if(IsNullOrEmpty(url)){
				return temp;
			}

			String[] urlTokens = (String[]) SplitString(url, false, '&', true, true);

			for(int index1 = 0 ; index1 <  urlTokens.Length; index1++){

				String[] tokens = (String[]) SplitString(urlTokens[index1], false, '=', true, true);

				// Query keys already named in the pattern are skipped, so slot values win over
				// repeated query parameters.
				String tempPattern = "?" + tokens[0].ToLower() + ";";


				bool containsAuthtoken = false;
				for(int index2 = 0 ; index2 < patterns.Length ; index2++){
					if(EqualIgnoreCase(patterns[index2], tempPattern)){
						containsAuthtoken = true;
						break;
					}
				}

				if(!containsAuthtoken){

					temp.Append(tokens[0].ToLower() + '=' + tokens[1] + ';');

				}
			}

			return temp;
		}

		// Splits the passed in string into three upper-cased parts.
		private static String[] ParseKeyValuePair(String a)
		{
			String first = "", second = "", third = "";
			String[] ret = new String[3];

			// Example: "A:B:C" gives [A,B,C], "A:B" gives [A,"",B], and "A" gives [A,"",""].
			int index = a.LastIndexOf(":");
			if(index > -1){
				third = MelmeTro.core.j2cs.Converter.GetSubstring(a, index + 1).ToUpper();
				a = MelmeTro.core.j2cs.Converter.GetSubstring(a, 0, index);
			}

			index = a.IndexOf(":");
			if(index > -1){
				second = MelmeTro.core.j2cs.Converter.GetSubstring(a, index + 1).ToUpper();
				first = MelmeTro.core.j2cs.Converter.GetSubstring(a, 0, index).ToUpper();
			}

			if(IsNullOrEmpty(first)){
				first = a.ToUpper();
			}
			
			ret[0] = first;
			ret[1] = second;
			ret[2] = third;
			return ret;
		}

        public static object NewInstance(System.Type cls)
        {
            object ret = null;
            // Activator.CreateInstance needs a public parameterless constructor and throws
            // otherwise.
            ret = Activator.CreateInstance(cls);
            return ret;
        }

    }
}

using System;
using System.IO;

namespace App.Messaging {
	/// <summary>
	/// Restricts a script block to allowed users, roles or auth tokens.
	/// </summary>
	internal sealed class PageOperation : IScriptBuilder, IExpressionWriter {
		
		public const int TopLevel = 0;
		public const int Block = 1;
		
        private string keywordName;
		
		public int Mode;
		
		private ElementNode node;
		
		private IScriptBuilder elseBlock;
		
		private FormatString roles;
		
		private FormatString users;
		
		private FormatString authTokens;
		
		public bool AllowRemote = true;
		
		private FormatString authScheme;
		
		private string errorMessage = "";
		
		private string errorCode = "";
		
		private string sourcePath;
		
		/// <summary>
		/// Initializes the restriction from a script element.
		/// </summary>
		/// <param name="element">The restrict element.</param>
		public PageOperation(ElementNode element) {
			this.node = element;
			this.keywordName = Keyword.GetNodeName(element);
			this.sourcePath = node.Parser.FileName;
			
			this.elseBlock = null;
			
			ObjectList3 children = node.GetChildren();
			if ((children != null) && ((children.Size() > 0))) {
				this.Mode = 1;
			}
			else {
				OperationFactory.CreateOperation(element.GetParent());
				if (!((element.GetParent().ScriptBuilder is ScriptBlock))) {
					throw new ScriptException(this.ToText(), this.ToText() + " can only appear at the top of the script.", element);
				}
			}
			
			IReadable attributes = element.AttributeList.Iterator();
			while (attributes.HasValue()) {
				AttributeNode attribute = (AttributeNode)attributes.GetValueObject();
				string name = attribute.GetName();
				string value = attribute.GetValue();
				if (name.ToLower().StartsWith("user")) {
					this.users = new FormatString(value, this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(name, "role")) {
					this.roles = new FormatString(value, this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(name, "authtoken")) {
					this.authTokens = new FormatString(value, this.node);
				}
				else if (StringHelper.EqualsIgnoreCase(name, "visibility")) {
					// Remote callers are allowed unless the visibility is local.
					this.AllowRemote = !StringHelper.EqualsIgnoreCase(value, "local");
				}
				else if (StringHelper.EqualsIgnoreCase(name, "authscheme")) {
					this.authScheme = new FormatString(value, this.node);
				}
				else {
					throw new ScriptException(this.ToText(), "Unknown attribute " + name + ".", element);
				}
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PageOperation"/> class.
		/// </summary>
		/// <param name="users">Allowed users.</param>
		/// <param name="roles">Allowed roles.</param>
		/// <param name="sourcePath">Path of the script.</param>
		public PageOperation(string users, string roles, string sourcePath) {
			if (!MirorelHelpers.IsEmpty(users)) {
				this.users = new FormatString(users, (ElementNode)null);
			}
			if (!MirorelHelpers.IsEmpty(roles)) {
				this.roles = new FormatString(roles, (ElementNode)null);
			}
			this.sourcePath = sourcePath;
		}
		
		/// <summary>
		/// Runs the enclosed block if the caller is authorized, else the else block.
		/// </summary>
		/// <param name="context">The request context.</param>
		public void Append(RequestContext context) {
			if (this.Mode == 1) {
				if (this.IsAuthorized(context)) {
					IReadable children = node.GetChildren().Iterator();
					while (children.HasValue()) {
						IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
						if (child != null) {
							child.Append(context);
						}
					}
					return;
				}
				else if (this.elseBlock != null) {
					this.elseBlock.Append(context);
				}
			}
		}
		
		/// <summary>
		/// Determines whether the current caller is authorized.
		/// </summary>
		/// <returns><c>true</c> if the caller is authorized; otherwise, <c>false</c>.</returns>
		/// <param name="context">The request context.</param>
		public bool IsAuthorized(RequestContext context) {
			bool authorized = false;

			string allowedUsers = (this.users == null ? null : this.users.Evaluate(context));
			string allowedRoles = (this.roles == null ? null : this.roles.Evaluate(context));
			string[] roleList = (MirorelHelpers.IsEmpty(allowedRoles) ? null : StringUtil.SplitAny(allowedRoles, true, new char[]{',', ';', ' ', '\t', '\n'}, true, true));
			string[] tokenList = (this.authTokens == null ? null : StringUtil.SplitAny(this.authTokens.Evaluate(context), true, new char[]{',', ';', ' ', '\t', '\n'}, true, true));
			
			IRecordView view = ContextProvider.GetDefaultContext();
			
			string user = null;
			string authToken = null;
			
			bool tokenFromUrl = false;
			if (view != null) {
				user = view.s();
				
				authToken = view.GetSource().F(AuthFields.EvdefenAuthToken);
				if (authToken == null) {
					authToken = view.GetSource().F( AuthFields.MelmeTroAuthToken );
				}
				
				if (authToken == null) {
					authToken = view.GetSource().w("@" + AuthFields.AuthToken);
					tokenFromUrl = view.GetSource().c().IndexOf("@" + AuthFields.AuthToken) > 0;
				}
				
				if (authToken == null) {
					authToken = PageOperation.GetPathAuthToken(view);
					if (authToken != null) {
						tokenFromUrl = true;
					}
				}
			}
			
			if (authToken == null) {
				authToken = context.responseState.Timezone;
			}
			
			// Is this user one we allow?
			if (allowedUsers != null && !MirorelHelpers.IsEmpty(user)) {
				authorized = StringUtil.ContainsIgnoreCase(user, StringUtil.SplitAny(allowedUsers, true, new char[]{',', ';', ' ', '\t', '\n'}, true, true));
			}
			
			// Is this user in a role we allow?
			if (roleList != null && !authorized && !MirorelHelpers.IsEmpty(user)) {
				for (int roleIndex = 0; roleIndex < roleList.Length; roleIndex++) {
					if (view.s(roleList[roleIndex])) {
						authorized = true;
						break;
					}
				}
			}
			
			// Is this token authorized?
			if (tokenList != null && !authorized && !MirorelHelpers.IsEmpty(authToken)) {
				for (int tokenIndex = 0; tokenIndex < tokenList.Length; tokenIndex++) {
					if (authToken.Equals(tokenList[tokenIndex])) {
						authorized = true;
						break;
					}
				}
			}
			
			// Ask the authorization handlers.
			if (!authorized) {			
				// Obtain a separate environment for authorization
				RequestContext childContext = context.NewChildContext(context.PeekCallback(), context.OutputStream, context.inputStream);
				childContext.responseState = ServiceRequest.Clone(context.responseState);
				childContext.responseState.Accept = null;
				
				RequestContext3 handlers = new CallFacade(childContext);
				
				// Strip the base path from the script path.
				string scriptPath = MirorelHelpers.ToForwardSlashes(this.sourcePath);
				string basePath = MirorelHelpers.ToForwardSlashes(context.responseState.Locale);
				if (scriptPath.IndexOf(basePath) != -1 && basePath.Length < scriptPath.Length) {
					scriptPath = StringHelper.Substring(scriptPath, basePath.Length);
				}

				DataRow2 input = handlers.CreateItem();
				input.SetAttributeValue(AuthFields.User, user);
				input.SetAttributeValue(AuthFields.Roles, "");
			
				if (view != null) {
					input.SetAttributeValue(AuthFields.Method, view.GetSource().h());
					input.SetAttributeValue(AuthFields.IpAddress, view.GetSource().o());
				}
				else {
					input.SetAttributeValue(AuthFields.Method, context.GetRootMeta().Get(""));
				}

				input.SetAttributeValue(AuthFields.Script, scriptPath);
				input.SetAttributeValue(AuthFields.AuthToken, authToken);

				input.SetAttributeValue(AuthFields.AllowedUsers, allowedUsers);
				input.SetAttributeValue(AuthFields.AllowedRoles, allowedRoles);

                DataRow2[] results = handlers.QueryItemsWithOutput(ServiceHost.DefaultUrl, input, handlers.GetOutputItem());
				
				// Check the allow boolean of the query event
				if (results != null && results.Length > 0) {
					DataRow2 result = results[0];
					string allow = result.GetValue( AuthFields.Allow );
					
					this.errorMessage = result.GetValue( AuthFields.ErrorMessage );
					this.errorCode = result.GetValue( AuthFields.ErrorCode );
					if (allow != null && StringHelper.EqualsIgnoreCase(allow, "true")) {
						authorized = true;
					}
				}
				
				// Do a standard login analysis.
				if (!authorized) {
					// Detect username and password being passed if username/password
					// might have been independently passed to the web service.
					string password = "";
					string userName = user;

					// Check for an authentication scheme.
					string scheme = "";
					if (view != null) {
						// Checking in Authorization header first!
						string authorization = context.GetItemByKey("").Get( "Authorization" );
						if (authorization != null && authorization.Length > 0) {
							string[] parts = StringHelper.Split(authorization, " ");
							if (parts.Length > 1) {
								scheme = parts[0];
								string credentials = parts[1];
								if (scheme.ToLower().Equals("basic")) {
									userName = MirorelHelpers.DecodeUtf8Text( credentials );
									int separator = userName.IndexOf(':');
									if (separator >= 0) {
										password = StringHelper.Substring(userName, separator + 1);
										userName = StringHelper.Substring(userName, 0, separator);
									}
								}
							}
						}
					}
				
					if (!MirorelHelpers.IsEmpty(userName) || !MirorelHelpers.IsEmpty(authToken)) {
						DataRow2 loginInput = handlers.CreateItem();
						loginInput.SetAttributeValue(AuthFields.User, userName);
						loginInput.SetAttributeValue(AuthFields.Password, password);
						loginInput.SetAttributeValue(AuthFields.AuthMethod, scheme);
						loginInput.SetAttributeValue(AuthFields.AuthToken, authToken);
						loginInput.SetAttributeValue(AuthFields.AuthTokenFromUrl, tokenFromUrl.ToString() ?? "");
						
						results = handlers.QueryItemsWithOutput(ServiceHost.DefaultKeywords, loginInput, handlers.GetOutputItem());
						
						// Check the allow boolean of the authorize event
						if (results != null && results.Length > 0) {
							DataRow2 loginResult = results[0];
							string loginAllow = loginResult.GetValue( AuthFields.Allow );
							
							this.errorMessage = loginResult.GetValue( AuthFields.ErrorMessage );
							this.errorCode = loginResult.GetValue( AuthFields.ErrorCode );
							if (loginAllow != null && StringHelper.EqualsIgnoreCase(loginAllow, "true")) {
								// Set a new username to use.
								if (view != null) {
									user = view.s();
								}
								if (MirorelHelpers.IsEmpty(user)) {
									user = loginResult.GetValue( AuthFields.User );
								}
							}
						}
					}
				
					// Re-analyze
					if (!MirorelHelpers.IsEmpty(user) || !MirorelHelpers.IsEmpty(authToken)) {
						input = handlers.CreateItem();
						input.SetAttributeValue(AuthFields.User, user);
						input.SetAttributeValue(AuthFields.Roles, "");

						if (view != null) {
							input.SetAttributeValue(AuthFields.Method, view.GetSource().h());
							input.SetAttributeValue(AuthFields.IpAddress, view.GetSource().o());
						}
						else {
							input.SetAttributeValue(AuthFields.Method, context.GetRootMeta().Get(""));
						}
		
						// Add Parameters
						input.SetAttributeValue(AuthFields.Script, scriptPath);
						
						input.SetAttributeValue(AuthFields.AllowedUsers, allowedUsers);
						input.SetAttributeValue(AuthFields.AllowedRoles, allowedRoles);
						
						results = handlers.QueryItemsWithOutput(ServiceHost.DefaultUrl, input, handlers.GetOutputItem());
						
						// Check the allow boolean of the authorize event
						if (results != null && results.Length > 0) {
							DataRow2 checkResult = results[0];
							string checkAllow = checkResult.GetValue( AuthFields.Allow );
							
							this.errorMessage = checkResult.GetValue( AuthFields.ErrorMessage );
							this.errorCode = checkResult.GetValue( AuthFields.ErrorCode );
							if (checkAllow != null && StringHelper.EqualsIgnoreCase(checkAllow, "true")) {
								authorized = true;
							}
						}
					}
				}
			}
			
			// Setup full logged in user for all things which are protected.
			if (authorized == true && !MirorelHelpers.IsEmpty(user)) {
				((MirorelItem)context.items.Get("_mirorel")).DefaultUser = user;
			}
			
			// Ask the client for credentials.
			if (authorized == false && view != null) {
				DataRecord headers = context.GetItemByKey("");
				string schemes = (this.authScheme == null ? "Basic" : this.authScheme.Evaluate(context));
				if (StringUtil.EqualsIgnoreCase(schemes, "Basic") == true) {
					headers.WriteAttr("WWW-Authenticate", "Basic realm=\"EvdeFen Web Server\"");
				}
				if (StringUtil.EqualsIgnoreCase(schemes, "NTLM") == true) {
					headers.WriteAttr("WWW-Authenticate", "NTLM");
				}
				if (StringUtil.EqualsIgnoreCase(schemes, "Negotiate") == true) {
					headers.WriteAttr("WWW-Authenticate", "Negotiate");
				}
				if (StringUtil.EqualsIgnoreCase(schemes, "Digest") == true) {
					headers.WriteAttr("WWW-Authenticate", "Digest");
				}

				DataRecord response = context.GetItemByKey("_response");
				if (MirorelHelpers.IsEmpty(user) == true) {
					response.WriteAttr( "statuscode", "401" );
					response.WriteAttr( "statusdescription", "Unauthorized." );
					view.GetWriter().c(401, "Unauthorized.");
				}
				else {
					response.WriteAttr( "statuscode", "403" );
					response.WriteAttr( "statusdescription", "Forbidden." );
					view.GetWriter().c(403, "Forbidden.");
				}
			}
			return authorized;
		}
		
		/// <summary>
		/// Gets the error message of the last authorization.
		/// </summary>
		public string GetErrorMessage() {
			return this.errorMessage;
		}
		
		/// <summary>
		/// Gets the error code of the last authorization.
		/// </summary>
		public string GetErrorCode() {
			return this.errorCode;
		}
		
		/// <summary>
		/// Attaches an else block to this element.
		/// </summary>
		/// <param name="element">The element to attach.</param>
		public void WriteExpression(ElementNode element) {
			if (element.ScriptBuilder is ElseBlock) {
				this.node.RemoveChild(element);
				this.elseBlock = (ElseBlock)element.ScriptBuilder;
			}
		}

		/// <summary>
		/// Returns the first path segment after the base path that starts with '@', without the '@'.
		/// </summary>
		/// <param name="view">The current record view.</param>
		public static string GetPathAuthToken(IRecordView view) {
			if (view == null) {
				return null;
			}
			string token = null;
			string path = view.GetSource().N();
			string basePath = view.GetSource().i();
			string rest = StringHelper.Substring(path, basePath.Length);
			if (rest.Length > 1) {
				string[] segments = StringHelper.Split(rest, "/");
				for (int index = 0; index < segments.Length; index++) {
					if (segments[index].StartsWith("@") && segments[index].Length > 1) {
						token = StringHelper.Substring(segments[index], 1);
						break;
					}
				}
			}
			return token;
		}
	
		/// <summary>
		/// Gets the keyword name.
		/// </summary>
		public string ToText() {
			return this.keywordName;
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="PageOperation"/> class.
		/// </summary>
		/// <param name="keywordName">The keyword name.</param>
		/// <param name="mode">The compile mode.</param>
		/// <param name="users">Allowed users.</param>
		/// <param name="roles">Allowed roles.</param>
		/// <param name="authTokens">Allowed auth tokens.</param>
		/// <param name="allowRemote">Whether remote callers are allowed.</param>
		/// <param name="authScheme">Authentication schemes to offer.</param>
		/// <param name="sourcePath">Path of the script.</param>
		public PageOperation(string keywordName, int mode, string users, string roles, string authTokens, bool allowRemote, string authScheme, string sourcePath) {
			this.keywordName = keywordName;

			this.Mode = mode;
			
			if (users != null) {
				this.users = new FormatString(users, (ElementNode)null);
			}
			if (roles != null) {
				this.roles = new FormatString(roles, (ElementNode)null);
			}
			if (authTokens != null) {
				this.authTokens = new FormatString(authTokens, (ElementNode)null);
			}
			
			this.AllowRemote = allowRemote;
			
			if (authScheme != null) {
				this.authScheme = new FormatString(authScheme, (ElementNode)null);
			}
			this.sourcePath = sourcePath;
		}
		
		/// <summary>
		/// Writes the compiled block.
		/// </summary>
		/// <param name="builder">The code builder.</param>
		public void AppendClause(CodeBuilder builder) {
			if (this.Mode == 0) {
				throw new MirorelException(KeywordMatcher.Qualify(this.ToText(), "compile"), "The file " + "MIRORELRestrictKeyWord" + " only should be compiled via " + "MIRORELRootKeyWord" + ".");
			}
		
			if (builder is DefaultCodeBuilder) {
				this.CompileBlock( (DefaultCodeBuilder)builder );
			}
			else {
				builder.ThrowUnsupported( this.ToText() );
			}
		}
		
		/// <summary>
		/// Writes the guarded block and its else branch.
		/// </summary>
		/// <param name="builder">The code builder.</param>
		private void CompileBlock(DefaultCodeBuilder builder) {
			// Emit the source element as a comment.
			if (this.node != null) {
				builder.CommentFormatted(this.node).NewLine();
			}
			
			// Code is compiled into:
			//     if (new MIRORELRestrictKeyWord(...).isAuthorized(...)) {
			//     
			//     }
			//     else {
			//     
			//     }
			builder.Write("if (");
			builder.WriteConstructorCall("MIRORELRestrictKeyWord", new object[] { this.ToText(), this.Mode, this.users, this.roles, this.authTokens, this.AllowRemote, this.authScheme, "getFileBeingParsed()" }).Write(".isAuthorized(");
			builder.WriteCurrentVariable().Write(")) {").NewLine().IndentIn();
			
			IReadable children = node.GetChildren().Iterator();
			while (children.HasValue()) {
				IScriptBuilder child = (IScriptBuilder)((ElementNode)children.GetValueObject()).ScriptBuilder;
				if (child != null) {
					child.AppendClause(builder);
				}
			}
			
			if (this.elseBlock != null) {
				builder.IndentOut().Write("} else {").NewLine().IndentIn();
				this.elseBlock.AppendClause(builder);
			}
			builder.IndentOut().Write("}").NewLine();
		}
		
		/// <summary>
		/// Declares the restriction when compiled at the top of the script.
		/// </summary>
		/// <param name="builder">The code builder.</param>
		public string CompileInit(CodeBuilder builder) {
			// A block element is compiled in place, not through compileInit.
			if (this.Mode == 1) {
				throw new MirorelException(KeywordMatcher.Qualify(this.ToText(), "compile"), "The block " + "MIRORELRestrictKeyWord" + " only should not be compiled via compileInit.");
			}
			
			if (builder is DefaultCodeBuilder) {
				return this.CompileInitCore( (DefaultCodeBuilder)builder );
			}
			else {
				builder.ThrowUnsupported( this.ToText() );	
			}
			return null;
		}
		
		/// <summary>
		/// Declares the restriction variable.
		/// </summary>
		/// <param name="builder">The code builder.</param>
		private string CompileInitCore(DefaultCodeBuilder builder) {
			// Emit the source element as a comment.
			if (this.node != null) {
				builder.CommentFormatted(this.node).NewLine();
			}
			
			String variable = builder.DeclareVariable( "MIRORELRestrictKeyWord", new object[] { this.ToText(), this.Mode, this.users, this.roles, this.authTokens, this.AllowRemote, this.authScheme, "getFileBeingParsed()" } );
			
			builder.EndStatement();
			
			return variable;
		}

		/// <summary>
		/// Gets the script path.
		/// </summary>
		public string GetSourcePath() {
			return this.sourcePath;
		}

		/// <summary>
		/// Sets the script path.
		/// </summary>
		/// <param name="sourcePath">The script path.</param>
		public void SetSourcePath(string sourcePath) {
			this.sourcePath = sourcePath;
		}
		
		/// <summary>
		/// Matcher identifying the restrict element.
		/// </summary>
		internal static KeywordMatcher Keyword = new KeywordMatcher("restrict", "mirorel:restrict", "api:restrict", new string[] {});
		
	}
	
}

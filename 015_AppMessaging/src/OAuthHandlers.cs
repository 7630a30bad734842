/*
 * Runs three OAuth steps for a connection: requesting a token, building the authorization URL, and
 * refreshing a token. Each handler builds an OAuthSettings from the connection properties and
 * passes it to the empty ApplyOptions hook, which a subclass can override. The handler then calls
 * UrlEncoder. The token handlers write the access token, refresh token and ExpiresIn as one pushed
 * result row. The URL handler writes a single url field the same way.
 */
using System;

namespace App.Messaging
{
    class OAuthAuthorizeHandler : CachedQuery
    {
        /// <summary>
        /// Stored on the instance rather than in a local, so the overridable ApplyOptions and
        /// WriteTokens hooks and any subclass can reach the settings of the last Execute.
        /// </summary>
        protected internal OAuthSettings token;

        public void Execute(RequestContext3 context)
        {
            token = OAuthSettings.FromConnectionProperties(context);
            // A non-empty scope input is written into the request parameters before ApplyOptions
            // runs, so an override can still change or replace it.
            if (!StringUtil.IsNullOrEmpty(context.GetValue("scope")))
            {
                token.GetParameters().Put("scope", context.GetValue("scope"));
            }

            ApplyOptions(context, token);

            string authMode = context.GetValue("AuthMode");
            try
            {
                // Only the exact value WEB selects mode 0. Any other value, including an empty or
                // missing AuthMode, selects mode 1.
                if (!StringUtil.IsNullOrEmpty(authMode) && StringUtil.AreEqual(authMode, "WEB"))
                {
                    UrlEncoder.RequestToken(token, context, true, 0);
                }
                else
                {
                    UrlEncoder.RequestToken(token, context, true, 1);
                }
            }
            catch (MirorelException ex)
            {
                // Only this exact timeout message becomes a 500 error with a hint about
                // credentials and the callback URL. Any other error from the token request is
                // rethrown unchanged.
                if (ex.GetErrorMessage().Equals("Timeout. Please try again."))
                {
                    throw ErrorMessages4.Create("500", "Request timed out. Either there is a server issue, or you've entered wrong credentials or wrong callback url.");
                }
                throw;
            }

            // Reached only when the token request did not throw, so the output row is never pushed
            // for a failed request.
            WriteTokens(context, token);
        }

        public virtual void ApplyOptions(RequestContext3 context, OAuthSettings settings)
        {
        }

        public virtual void WriteTokens(RequestContext3 context, OAuthSettings settings)
        {
            context.SetField("OAuthAccessToken", settings.GetAccessToken());
            context.SetField("OAuthRefreshToken", settings.GetRefreshTokenValue());
            // The timeout value is turned into text by concatenation with an empty string, so
            // ExpiresIn holds its default string form.
            context.SetField("ExpiresIn", "" + settings.GetWebServerTimeout());
            context.PushResults();
        }

        public string GetDescription()
        {
            return "";
        }

        public OAuthAuthorizeHandler() { }
    }

    class OAuthUrlHandler : CachedQuery
    {
        public string GetDescription()
        {
            return "";
        }

        public void Execute(RequestContext3 context)
        {
            OAuthSettings settings = OAuthSettings.FromConnectionProperties(context);
            this.ApplyOptions(context, settings);
            string url = UrlEncoder.GetAuthorizationUrl(settings, context, true);
            context.SetField("url", url);
            context.PushResults();
        }

        public virtual void ApplyOptions(RequestContext3 context, OAuthSettings settings)
        {
        }

        public OAuthUrlHandler() { }
    }

    class TokenRefreshHandler : CachedQuery
    {
        public string GetDescription()
        {
            return null;
        }

        public void Execute(RequestContext3 context)
        {
            OAuthSettings settings = OAuthSettings.FromConnectionProperties(context);
            // The grant type is set before ApplyOptions, so a subclass override sees the refresh
            // grant and can still replace it.
            settings.SetGrantType("refresh");
            ApplyOptions(context, settings);
            // Unlike the authorize handler, refresh ignores AuthMode and always passes mode 0.
            UrlEncoder.RequestToken(settings, context, true, 0);
            WriteTokens(context, settings);
        }

        public virtual void ApplyOptions(RequestContext3 context, OAuthSettings settings)
        {
        }

        public void WriteTokens(RequestContext3 context, OAuthSettings settings)
        {
            context.SetField("OAuthAccessToken", settings.GetAccessToken());
            context.SetField("OAuthRefreshToken", settings.GetRefreshTokenValue());
            context.SetField("ExpiresIn", "" + settings.GetWebServerTimeout());
            context.PushResults();
        }

        public TokenRefreshHandler() { }
    }
}

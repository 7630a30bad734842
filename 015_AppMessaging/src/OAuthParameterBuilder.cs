/*
 * Fills an OAuth settings row from connection properties and from values already in the row, for
 * either the 1.0 flow (AddLegacyTokens) or the 2.0 flow (AddOAuth2Tokens). Each token method
 * writes its version and tokens, then calls AddClientSettings, which picks the callback URL and
 * client credentials and ends by calling AddJwtSettings, so one call fills the whole row.
 * MapGoogleTokens copies provider-style keys into the OAuth* names that AddOAuth2Tokens and
 * AddAuthorizationParams read from the row, so it has to run before them when those keys are the
 * source. AddAuthorizationParams renames the row's own settings to request parameter names and
 * upper-cases several of them.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
    internal class OAuthParameterBuilder
    {
        /// <summary>
        /// Each token falls back to its _persist_ property when the plain property is null or
        /// empty. The second lookup's result is written as is, so the token and token_secret
        /// attributes are always set, even when neither property holds a value.
        /// </summary>
        public static void AddLegacyTokens(IDataConnection connection, DataRow2 item, string encryptedClientId, string encryptedClientSecret, string callbackUrl)
        {
            item.SetAttributeValue("version", "1.0");
            string tokenSecret = connection.GetConnectionProperty("oauthaccesstokensecret");
            if (StringUtil.IsNullOrEmpty(tokenSecret)) tokenSecret = connection.GetConnectionProperty("_persist_oauthaccesstokensecret");
            item.SetAttributeValue("token_secret", tokenSecret);
            string token = connection.GetConnectionProperty("oauthaccesstoken");
            if (StringUtil.IsNullOrEmpty(token)) token = connection.GetConnectionProperty("_persist_oauthaccesstoken");
            item.SetAttributeValue("token", token);
            AddClientSettings(connection, item, encryptedClientId, encryptedClientSecret, callbackUrl);
        }

        /// <summary>
        /// Connection properties take precedence over values already in the row. For example, with
        /// OAuthAccessToken empty on the connection and "abc" in the row, token becomes "abc". When
        /// neither source has a value, the token or refresh_token attribute is left as it was, not
        /// cleared.
        /// </summary>
        public static void AddOAuth2Tokens(IDataConnection connection, DataRow2 item, string encryptedClientId, string encryptedClientSecret, string callbackUrl)
        {

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthAccessToken")))
            {
                item.SetAttributeValue("token", connection.GetConnectionProperty("OAuthAccessToken"));
            }
            else if (!StringUtil.IsNullOrEmpty(item.GetValue("OAuthAccessToken")))
            {
                item.SetAttributeValue("token", item.GetValue("OAuthAccessToken"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthRefreshToken")))
            {
                item.SetAttributeValue("refresh_token", connection.GetConnectionProperty("OAuthRefreshToken"));
            }
            else if (!StringUtil.IsNullOrEmpty(item.GetValue("OAuthRefreshToken")))
            {
                item.SetAttributeValue("refresh_token", item.GetValue("OAuthRefreshToken"));
            }
            item.SetAttributeValue("version", "2.0");
            AddClientSettings(connection, item, encryptedClientId, encryptedClientSecret, callbackUrl);
        }

        /// <summary>
        /// The callback URL is chosen in this order: the row's CallbackUrl, then the connection's
        /// CallbackUrl, then the callbackUrl argument. The argument falls back to
        /// DefaultCallbackUrl when it is null or empty.
        /// </summary>
        public static void AddClientSettings(IDataConnection connection, DataRow2 item, string encryptedClientId, string encryptedClientSecret, string callbackUrl)
        {
            if (StringUtil.IsNullOrEmpty(callbackUrl)) callbackUrl = DefaultCallbackUrl;

            // The same fixed ASCII key decrypts both the client id and the client secret. It is
            // turned back into a string before being passed to DecryptAes.
            byte[] key = System.Text.Encoding.ASCII.GetBytes("EMBEDDED_KEY_PLACEHOLDER");

            string clientId = "";
            string clientSecret = "";

            // Only the encrypted id is tested. Once it is non-empty, the secret is decrypted as
            // well, and any failure from either call is rethrown by the catch below.
            if (!StringUtil.IsNullOrEmpty(encryptedClientId))
            {
                try
                {
                    clientId = StringUtil.BytesToString(CryptoHelper2.DecryptAes(StringUtil.BytesToString(key), encryptedClientId));
                    clientSecret = StringUtil.BytesToString(CryptoHelper2.DecryptAes(StringUtil.BytesToString(key), encryptedClientSecret));
                }
                catch (Exception ex)
                {
                    // Any decryption failure comes out as an MirorelException with an empty code and
                    // only the original message.
                    throw new MirorelException("", StringUtil.GetMessage(ex));
                }
            }

            // The browser launch command is copied only when the connection sets it. Otherwise any
            // launch_browser_cmd already in the row is kept.
            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthLaunchBrowserCmd")))
            {
                item.SetAttributeValue("launch_browser_cmd", connection.GetConnectionProperty("OAuthLaunchBrowserCmd"));
            }

            if (!StringUtil.IsNullOrEmpty(item.GetValue("CallbackUrl")))
            {
                item.SetAttributeValue("callback_url", item.GetValue("CallbackUrl"));
            }
            else if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("CallbackUrl")))
            {
                item.SetAttributeValue("callback_url", connection.GetConnectionProperty("CallbackUrl"));
            }
            else
            {
                item.SetAttributeValue("callback_url", callbackUrl);
            }

            // Connection-supplied client id and secret are written before the check below, so they
            // take the place of the decrypted built-in pair.
            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("oauthclientid")))
            {
                item.SetAttributeValue("client_id", connection.GetConnectionProperty("oauthclientid"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("oauthclientsecret")))
            {
                item.SetAttributeValue("client_secret", connection.GetConnectionProperty("oauthclientsecret"));
            }

            // The decrypted built-in credentials are used only when neither client_id nor
            // client_secret is set. If only one was supplied, nothing is filled in and
            // IsEvdeFenOAuth is not set. Without an encrypted id, both are set to empty strings.
            if (StringUtil.IsNullOrEmpty(item.GetValue("client_id")) && StringUtil.IsNullOrEmpty(item.GetValue("client_secret")))
            {
                item.SetAttributeValue("client_id", clientId);
                item.SetAttributeValue("client_secret", clientSecret);
                item.SetAttributeValue("IsEvdeFenOAuth", "true");
            }

            // JWT settings are applied last. An OAuthJWTCert property can still switch
            // oauth_use_jwt on after the client settings are in place.
            AddJwtSettings(connection, item);
        }

        /// <summary>
        /// Each JWT property is copied only when it is non-empty, so an existing row attribute
        /// survives an unset property. OAuthJWTCert is handled after oauthusejwt, so a certificate
        /// forces oauth_use_jwt to "true" even if oauthusejwt held another value.
        /// </summary>
        public static void AddJwtSettings(IDataConnection connection, DataRow2 item)
        {
            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("oauthusejwt")))
            {
                item.SetAttributeValue("oauth_use_jwt", connection.GetConnectionProperty("oauthusejwt"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTIssuer")))
            {
                item.SetAttributeValue("jwt_issuer", connection.GetConnectionProperty("OAuthJWTIssuer"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTSubject")))
            {
                item.SetAttributeValue("jwt_subject", connection.GetConnectionProperty("OAuthJWTSubject"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTValidityTime")))
            {
                item.SetAttributeValue("jwt_validity_time", connection.GetConnectionProperty("OAuthJWTValidityTime"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTCertType")))
            {
                item.SetAttributeValue("jwt_cert_store_type", connection.GetConnectionProperty("OAuthJWTCertType"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTCert")))
            {
                item.SetAttributeValue("jwt_cert_store", connection.GetConnectionProperty("OAuthJWTCert"));
                item.SetAttributeValue("oauth_use_jwt", "true");
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTCertPassword")))
            {
                item.SetAttributeValue("jwt_cert_store_password", connection.GetConnectionProperty("OAuthJWTCertPassword"));
            }

            if (!StringUtil.IsNullOrEmpty(connection.GetConnectionProperty("OAuthJWTCertSubject")))
            {
                item.SetAttributeValue("jwt_cert_subject", connection.GetConnectionProperty("OAuthJWTCertSubject"));
            }
        }

        /// <summary>
        /// Reads the unprefixed names but clears the ggl:-prefixed attributes. For example,
        /// authtoken "abc" becomes OAuthAccessToken "abc" and ggl:authtoken is cleared. Each key is
        /// handled on its own, so a missing one leaves its target untouched.
        /// </summary>
        public static void MapGoogleTokens(DataRow2 item)
        {
            if (!StringUtil.IsNullOrEmpty(item.GetValue("authtoken")))
            {
                item.SetAttributeValue("OAuthAccessToken", item.GetValue("authtoken"));
                item.ClearAttribute("ggl:authtoken");
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("refresh_token")))
            {
                item.SetAttributeValue("OAuthRefreshToken", item.GetValue("refresh_token"));
                item.ClearAttribute("ggl:refresh_token");
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("expires_in")))
            {
                item.SetAttributeValue("ExpiresIn", item.GetValue("expires_in"));
                item.ClearAttribute("ggl:expires_in");
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("url")))
            {
                item.SetAttributeValue("URL", item.GetValue("url"));
                item.ClearAttribute("ggl:url");
            }
        }

        /// <summary>
        /// AuthMode, ApprovalPrompt, ResponseType and AccessType are upper-cased with the current
        /// culture's ToUpper. Scope and CallbackURL pass through unchanged, and CallbackURL is
        /// written as redirect_uri.
        /// </summary>
        public static void AddAuthorizationParams(DataRow2 item)
        {
            if (!StringUtil.IsNullOrEmpty(item.GetValue("AuthMode")))
            {
                item.SetAttributeValue("authmode", item.GetValue("AuthMode").ToUpper());
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("Scope")))
            {
                item.SetAttributeValue("scope", item.GetValue("Scope"));
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("CallbackURL")))
            {
                item.SetAttributeValue("redirect_uri", item.GetValue("CallbackURL"));
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("ApprovalPrompt")))
            {
                item.SetAttributeValue("approval_prompt", item.GetValue("ApprovalPrompt").ToUpper());
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("ResponseType")))
            {
                item.SetAttributeValue("response_type", item.GetValue("ResponseType").ToUpper());
            }
            if (!StringUtil.IsNullOrEmpty(item.GetValue("AccessType")))
            {
                item.SetAttributeValue("access_type", item.GetValue("AccessType").ToUpper());
            }
            // Runs after AccessType is copied, so app mode overrides any configured access type.
            // For example, AuthMode "app" first writes authmode "APP", and this case-insensitive
            // check then sets access_type to OFFLINE.
            if (!StringUtil.IsNullOrEmpty(item.GetValue("authmode")) && "APP".Equals(item.GetValue("authmode"), StringComparison.OrdinalIgnoreCase))
            {
                item.SetAttributeValue("access_type", "OFFLINE");
            }
            // The refresh token goes out under the camel-case name refreshToken, not
            // refresh_token.
            if (!StringUtil.IsNullOrEmpty(item.GetValue("OAuthRefreshToken")))
            {
                item.SetAttributeValue("refreshToken", item.GetValue("OAuthRefreshToken"));
            }
            // A Verifier value is sent as the authorization code parameter.
            if (!StringUtil.IsNullOrEmpty(item.GetValue("Verifier")))
            {
                item.SetAttributeValue("code", item.GetValue("Verifier"));
            }
        }

        public OAuthParameterBuilder()
        {
        }

        /// <summary>
        /// Used by AddClientSettings only when no callback URL is passed and neither the row nor
        /// the connection supplies one. It is a public static field that is not readonly, so any
        /// code can change it for all later calls.
        /// </summary>
        public static string DefaultCallbackUrl = "http://localhost:33333";


    }


}

// Stand-in for Dropbox.Api's sign-in helper (DropboxOAuth2Helper, OAuth2Response, OAuthResponseType).
// There is no Dropbox sign-in page here: GetAuthorizeUri signs the app in at once and gives the
// redirect URI carrying the token in its fragment (access_token, token_type, uid, state), as the
// sign-in page would redirect to it; ParseTokenFragment reads such a fragment back.
using System;
using System.Collections.Generic;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Token
    }

    public class OAuth2Response
    {
        public OAuth2Response(string accessToken, string uid, string state)
        {
            AccessToken = accessToken;
            Uid = uid;
            State = state;
        }

        public string AccessToken { get; }
        public string Uid { get; }
        public string State { get; }
    }

    public static class DropboxOAuth2Helper
    {
        public static Uri GetAuthorizeUri(OAuthResponseType responseType, string clientId, Uri redirectUri, string state)
        {
            string fragment = "access_token=" + Guid.NewGuid().ToString("N") + "&token_type=bearer&uid="
                + Uri.EscapeDataString(Environment.UserName) + "&state=" + Uri.EscapeDataString(state);
            return new UriBuilder(redirectUri) { Fragment = fragment }.Uri;
        }

        public static OAuth2Response ParseTokenFragment(Uri redirectUri)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in redirectUri.Fragment.TrimStart('#').Split('&'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                values[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            string accessToken, uid, state;
            values.TryGetValue("access_token", out accessToken);
            values.TryGetValue("uid", out uid);
            values.TryGetValue("state", out state);
            return new OAuth2Response(accessToken, uid, state);
        }
    }
}

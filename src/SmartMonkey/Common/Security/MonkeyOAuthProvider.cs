/*
 * Produces OAuth credentials by handing the URI and HTTP verb to OAuthHelper.GetSignedUrl and
 * returning its result.
 */
using Autodesk.SmartMonkey.Utility;
using System;

namespace SmartMonkey.Common.Security
{
    public sealed class MonkeyOAuthProvider : IOAuthProvider
    {
        public string GenerateOAuthHeader(Uri uri, string method)
        {
            return OAuthHelper.GetSignedUrl(uri, method);   
        }
    }
}

/*
 * Builds the parameter list for a two-legged OAuth 1.0 Authorization header. It starts from five
 * oauth_ protocol values, with a fresh nonce and timestamp on each call. It adds the request URI's
 * decoded query parameters, normalizes and sorts them, and builds the signature base string. That
 * string is signed with HMAC-SHA1 using the consumer secret and an empty token secret. The query
 * parameters only go into the signature; the returned header has the oauth_ values and the
 * signature. An unset key or secret setting is read as an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.SmartMonkey.Utility
{
    /// <summary>
    /// Two-legged OAuth 1.0 signing (RFC 5849, HMAC-SHA1) with the consumer key and secret from the
    /// settings SMARTMONKEY_CONSUMER_KEY and SMARTMONKEY_CONSUMER_SECRET.
    /// </summary>
    public static class OAuthHelper
    {
        /// <summary>
        /// Returns the OAuth header parameters for a request; the URI's query parameters are signed
        /// with them.
        /// </summary>
        public static string GetSignedUrl(Uri uri, string method)
        {
            // The ordinal SortedDictionary keeps the header's names in byte order, so
            // oauth_signature, added later, lands between oauth_nonce and oauth_signature_method.
            SortedDictionary<string, string> oauthParams = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "oauth_consumer_key", Environment.GetEnvironmentVariable("SMARTMONKEY_CONSUMER_KEY") ?? string.Empty },
                { "oauth_nonce", Guid.NewGuid().ToString("N") },
                { "oauth_signature_method", "HMAC-SHA1" },
                { "oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() },
                { "oauth_version", "1.0" }
            };
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>(oauthParams);
            // For "?b=2&a=x%20y&a=1" this yields b=2, then a="x y", then a=1. A repeated name
            // stays as separate pairs, and empty segments from "&&" are dropped.
            foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The split limit of 2 keeps any further '=' in the value, and a name with no '='
                // gets an empty value.
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                parameters.Add(new KeyValuePair<string, string>(Decode(nameValue[0]), nameValue.Length > 1 ? Decode(nameValue[1]) : string.Empty));
            }
            // Names and values are escaped first and then sorted ordinally by name, then by value.
            // For the example above the order is a=1, a=x%20y, b=2, and then the oauth_ entries.
            string normalized = string.Join("&", parameters
                .Select(p => new { Name = Uri.EscapeDataString(p.Key), Value = Uri.EscapeDataString(p.Value) })
                .OrderBy(p => p.Name, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Name + "=" + p.Value));
            // GetLeftPart drops the query and keeps the scheme, host, non-default port and path.
            // Because the normalized string is escaped a second time here, a space inside it ends
            // up as %2520.
            string baseString = method.ToUpperInvariant() + "&" + Uri.EscapeDataString(uri.GetLeftPart(UriPartial.Path)) + "&" + Uri.EscapeDataString(normalized);
            // With no token secret the key is the escaped secret plus a trailing '&', so "secret"
            // becomes "secret&".
            string key = Uri.EscapeDataString(Environment.GetEnvironmentVariable("SMARTMONKEY_CONSUMER_SECRET") ?? string.Empty) + "&";
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                oauthParams["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)));
            }
            // Values are escaped again for the header, so the '+', '/' and '=' of the Base64
            // signature appear as %2B, %2F and %3D.
            return string.Join(", ", oauthParams.Select(p => p.Key + "=\"" + Uri.EscapeDataString(p.Value) + "\""));
        }

        /// <summary>
        /// A '+' is read as a space before percent-decoding, so a literal plus in the query only
        /// survives as %2B.
        /// </summary>
        private static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}

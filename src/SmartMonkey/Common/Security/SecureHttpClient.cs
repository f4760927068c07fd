using System;
using System.IO;
using System.Net;
using System.Text;

namespace SmartMonkey.Common.Security
{
    /// <summary>
    /// Sends requests signed with OAuth; a refused connection or an error status throws WebException.
    /// </summary>
    public static class SecureHttpClient
    {
        /// <summary>
        /// Returns the response body; content, when not null, is sent as a JSON body.
        /// </summary>
        public static string DoHttpRequest(Uri uri, string method, string content, IOAuthProvider oauthProvider)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = "OAuth " + oauthProvider.GenerateOAuthHeader(uri, method);
            if (content != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(content);
                request.ContentType = "application/json";
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

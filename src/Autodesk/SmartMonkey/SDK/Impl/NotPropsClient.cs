/*
 * Fetches the notification settings from the notconfig endpoint with an OAuth-signed GET and turns
 * the JSON reply into a NotProps, returning null on any failure.
 */
using Autodesk.SmartMonkey.SDK;
using Autodesk.SmartMonkey.SDK.Model;
using Autodesk.SmartMonkey.Contract.DataContracts;
using SmartMonkey.Common.Security;
using System;
using Newtonsoft.Json;

namespace Autodesk.SmartMonkey.SDK.Impl
{
    public class NotPropsClient : INotPropsClient
    {
        static readonly string ConfigServiceUrl = "/Services/SystemService.svc/json/notconfig";

        private string _baseUri;
        private IOAuthProvider _oauthProvider;

        public NotPropsClient(string baseUri, IOAuthProvider oauthProvider)
        {
            _baseUri = baseUri;
            _oauthProvider = oauthProvider;
        }

        public NotProps GetNotConfig()
        {
            var actionurl = _baseUri + ConfigServiceUrl;

            try
            {
                // get response content in string format
                var content = SecureHttpClient.DoHttpRequest(new Uri(actionurl), "GET", null, _oauthProvider);
                // An empty reply yields null without parsing.
                if ( string.IsNullOrEmpty(content) )
                {
                    return null;
                }
                // convert it to object
                var props = JsonConvert.DeserializeObject<NotPropsDTO>(content);
                // A JSON literal null deserializes to a null DTO, and the NotProps constructor
                // then throws, which the catch turns into null.
                return new NotProps(props);
           }
            catch (Exception)
            {
                // Network, parse and mapping errors all give null, so null alone does not say
                // which step failed.
                return null;
            }
        }
    }
}

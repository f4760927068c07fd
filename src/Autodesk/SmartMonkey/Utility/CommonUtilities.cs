using System;
using Newtonsoft.Json;

namespace Autodesk.SmartMonkey.Utility
{
    /// <summary>
    /// Settings and string helpers shared by the clients.
    /// </summary>
    public static class CommonUtilities
    {
        /// <summary>
        /// The default service site, from the setting SMARTMONKEY_SERVICE_SITE; null when unset.
        /// </summary>
        public static string SmartMonkeyServiceSite
        {
            get { return Environment.GetEnvironmentVariable("SMARTMONKEY_SERVICE_SITE"); }
        }

        /// <summary>
        /// Escapes a value for a query string.
        /// </summary>
        public static string EncodeQueryString(this string value)
        {
            return Uri.EscapeDataString(value);
        }

        public static string ObjToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}

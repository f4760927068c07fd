/*
 * Hands out one shared instance each of the collaboration client, A360 adapter and
 * notification-settings client, each built on first request from the static endpoint and OAuth
 * provider. The endpoint and provider are read only when a client is built, so calling the setters
 * later does not change clients already handed out. The provider defaults to MonkeyOAuthProvider
 * and the endpoint to a value from CommonUtilities.
 */
using SmartMonkey.Common.Security;
using System;

namespace Autodesk.SmartMonkey.SDK
{
    public class ServiceClientFacade
    {
        private static string SMK_Service_Uri = Utility.CommonUtilities.SmartMonkeyServiceSite;
        private static IOAuthProvider _oauthProvider = new MonkeyOAuthProvider();

        private static ICollaborationClient collaborationClient;
        private static IA360Adapter a360Adapter;
        private static INotPropsClient notPropsClient;

        public static ICollaborationClient GetCollaborationClient()
        {
            // An empty or null endpoint fails here, before any client is built.
            if (String.IsNullOrEmpty(SMK_Service_Uri))
            {
                throw new ArgumentException("SMK_Service_Uri could not be null");
            }
            if (_oauthProvider == null)
            {
                throw new ArgumentException("No IOAuthProvider found");
            }
            
            if (collaborationClient == null)
            {
                collaborationClient = new Impl.CollaborationClient( SMK_Service_Uri, _oauthProvider);
            }
            return collaborationClient;
        }

        public static IA360Adapter GetA360Adapter()
        {
            if (_oauthProvider == null)
            {
                throw new ArgumentException("No IOAuthProvider found");
            }
            // The adapter takes no endpoint, so only the provider is checked before it is built.
            if (a360Adapter == null)
            {
                a360Adapter = new Impl.A360Adapter(_oauthProvider);
            }
            return a360Adapter;
        }

        public static INotPropsClient GetNotPropsClient()
        {
            if (_oauthProvider == null)
            {
                throw new ArgumentException("No IOAuthProvider found");
            }
            if (notPropsClient == null)
            {
                notPropsClient = new Impl.NotPropsClient(SMK_Service_Uri, _oauthProvider);
            }
            return notPropsClient;
        }

        /// <summary>
        /// Accepts any value, including null; only GetCollaborationClient checks it.
        /// </summary>
        public static void SetSMKEndPoint(string url)
        {
            SMK_Service_Uri = url;
        }

        /// <summary>
        /// Null is rejected with ArgumentException, leaving the current provider in place.
        /// </summary>
        public static void SetOAuthProvider(IOAuthProvider oauthProvider)
        {
            if (oauthProvider != null)
            {
                _oauthProvider = oauthProvider;
            }
            else
            {
                throw new ArgumentException("Could not set a Null IOAuthProvider instance");
            }
        }
    }
}

/*
 * Wraps the Revit Server management clients and the collaboration web service behind the SDK
 * interfaces. A360Adapter keeps one project client and one model client in static fields shared by
 * every instance. It also installs a static signing callback that turns each management request
 * into an OAuth Authorization header. Project lookups block on the returned task, and non-empty id
 * mappings are kept in a static cache for later calls. CollaborationClient builds query-string
 * URLs from a RevitDoc and posts them through SecureHttpClient with its OAuth provider.
 */
using Autodesk.RevitServer.Management.Client;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.SmartMonkey.SDK.Model;
using Autodesk.SmartMonkey.Utility;
using SmartMonkey.Common;
using SmartMonkey.Common.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using RevitModel = Autodesk.RevitServer.Management.Client.ObjectModel.Model;

namespace Autodesk.SmartMonkey.SDK.Impl
{
    public class A360Adapter : IA360Adapter
    {
        private IOAuthProvider _oauthProvider;
        // cache the mapping from c4rId to A360 Id
        private static readonly IDictionary<Guid, string> IdMapping = new ConcurrentDictionary<Guid, string>();
        /// <summary>
        /// Created once by the first Init and reused by every adapter instance; later instances
        /// never replace it.
        /// </summary>
        private static IProjectClient projectClient = null;
        private static IModelClient modelClient = null;

        /// <summary>
        /// Init runs here, so the shared clients and signing callback are ready before any public
        /// method is called.
        /// </summary>
        public A360Adapter(IOAuthProvider oauthProvider)
        {
            _oauthProvider = oauthProvider;
            Init();
        }

        public void Init()
        {
            // The callback is set only while unset, so it stays bound to the first adapter that
            // ran Init, and that adapter's OAuth provider signs requests for all later instances
            // as well.
            if (ManagementClientFactory.SignRequest == null)
            {
                ManagementClientFactory.SignRequest = new SignRequestMethod(SignRequest);
            }
            ManagementClientFactory clientFactory = new ManagementClientFactory();
            if (projectClient == null)
            {
                projectClient = clientFactory.CreateProjectClient();
            }
            if (modelClient == null)
            {
                modelClient = clientFactory.CreateModelClient();
            }
        }
        
        /// <summary>
        /// Forwards to a static method of the factory; the adapter itself keeps no product state.
        /// </summary>
        public void AddProductInfo(string productName, string productVersion)
        {
            ManagementClientFactory.AddProductInformation(productName, productVersion);
        }

        /// <summary>
        /// Returns an empty string when the Guid is empty, the lookup fails or the project has no
        /// usable id.
        /// </summary>
        public string MapA360ProjectId(Guid projectId)
        {
            // Guid.Empty returns at once, with no cache lookup or network call.
            if (projectId.Equals(Guid.Empty))
            {
                return string.Empty;
            }

            // A cached id skips the request entirely.
            if (IdMapping.ContainsKey(projectId))
            {
                return IdMapping[projectId];
            }

            IRequest pRequest = CreateProjectRequest(projectId);
            Task<Project> projectTask = projectClient.Get(pRequest);
            try
            {
                // Blocks the caller until the request finishes; Wait throws if the task faults or
                // is canceled, and that lands in the empty catch below.
                projectTask.Wait();
                if (projectTask.IsCompleted && !projectTask.IsCanceled && !projectTask.IsFaulted)
                {
                    // Takes the id of the project's first external service; an empty
                    // ExternalServices sequence makes First throw, which is swallowed and yields
                    // an empty string.
                    String a360Id = projectTask.Result.ExternalServices.First().Id;
                    if (!string.IsNullOrEmpty(a360Id))
                    {
                        // Only a non-empty id is cached, so a failed or empty lookup is retried on
                        // the next call.
                        IdMapping[projectId] = a360Id;
                        return a360Id;
                    }
                }
            }
            catch(Exception)
            {
            }
            
            return string.Empty;
        }
      
        /// <summary>
        /// The list is returned empty when the request fails or yields null, so callers cannot tell
        /// a failure from a project with no models.
        /// </summary>
        public IList<RevitDoc> GetAllModels(Guid projectId)
        {
            IList< RevitDoc> revitDocs = new List<RevitDoc>();

            IModelRequest modelRequest = CreateModelRequest(projectId);
            Task<IEnumerable<RevitModel>> modelsTask = modelClient.GetAll(modelRequest);
            try
            {
                modelsTask.Wait();
                if (modelsTask.IsCompleted && !modelsTask.IsCanceled && !modelsTask.IsFaulted)
                {
                    IEnumerable<RevitModel> models = modelsTask.Result;
                    if ( models != null )
                    {
                        foreach ( RevitModel model in models )
                        {
                            // A360ProjectId is left at its empty default here; ModelId is the
                            // model's Id turned to text.
                            revitDocs.Add(new RevitDoc() { ProjectId = projectId, 
                                ModelId = model.Id.ToString(), 
                                ModelName = model.Name });
                        }                        
                    }
                }
            }
            catch (Exception)
            {
            }

            return revitDocs;
        }

        /// <summary>
        /// The request carries only the project Guid and the Get action, which SignRequest signs as
        /// an HTTP GET.
        /// </summary>
        private IRequest CreateProjectRequest(Guid projectId)
        {
            return new ProjectRequest
            {
                Project = new Project
                {
                    Id = projectId
                },
                Action = ActionType.Get
            };
        }

        /// <summary>
        /// Same shape as the project request, but used for the model client's GetAll call.
        /// </summary>
        private IModelRequest CreateModelRequest(Guid projectId)
        {
            return new ModelRequest
            {
                Project = new Project
                {
                    Id = projectId
                },
                Action = ActionType.Get
            };
        }

        /// <summary>
        /// Maps the request action to an HTTP verb, has the OAuth provider build credentials for
        /// the unsigned URI and that verb, and wraps them under the OAuth scheme.
        /// </summary>
        private AuthenticationHeaderValue SignRequest(IRequest request)
        {
            HttpMethod httpMethod;

            switch (request.Action)
            {
                case ActionType.Create: httpMethod = HttpMethod.Post; break;
                case ActionType.Delete: httpMethod = HttpMethod.Delete; break;
                case ActionType.Update: httpMethod = HttpMethod.Put; break;
                // Get and any action not listed above fall back to GET.
                default: httpMethod = HttpMethod.Get; break;
            }
            
            string oauthcreds = _oauthProvider.GenerateOAuthHeader(request.UnsignedUri, httpMethod.ToString());

             return new AuthenticationHeaderValue ( "OAuth",  oauthcreds );
        }
    }

    public class CollaborationClient : ICollaborationClient
    {
        /// <summary>
        /// The placeholders are filled in order: A360 project id as userId, model id as fileId and
        /// the encoded model name as centralFileName.
        /// </summary>
        private static readonly string SetActiveModelServiceUrl = "/Services/WorkSharingService.svc/json/setActiveModel?userId={0}&fileId={1}&centralFileName={2}";
        /// <summary>
        /// Placeholders are filled with the A360 project id, model id, action type, follow-up type
        /// and encoded model name; the two enum values are written by their names.
        /// </summary>
        private static readonly string AddActivityServiceUrl = "/Services/WorkSharingService.svc/json/addCollaborationActivity?fromId={0}&fileId={1}&actionType={2}&followupActionType={3}&activeCentralModelName={4}";
        private string _baseUri;
        private IOAuthProvider _oauthProvider;

        public CollaborationClient(string baseUri, IOAuthProvider oauthProvider)
        {
            _baseUri = baseUri;
            _oauthProvider = oauthProvider;
        }

        public bool SetActiveModel(RevitDoc revitDoc)
        {
            // The URL is built before the try, so a null RevitDoc or model name throws to the
            // caller instead of returning false.
            var actionurl = _baseUri + String.Format(SetActiveModelServiceUrl, revitDoc.A360ProjectId, revitDoc.ModelId, revitDoc.ModelName.EncodeQueryString());
            try
            {
             String returnStr =  SecureHttpClient.DoHttpRequest(new Uri(actionurl), "POST", null, _oauthProvider);

                 // Any non-empty response body counts as success; the body is not parsed.
                 return !string.IsNullOrEmpty(returnStr);
            }
            catch (System.Net.WebException )
            {
                // Only WebException becomes false; other exceptions, such as a malformed URI,
                // reach the caller.
                return false;
            }
        }

        public bool AddActivitity(RevitDoc revitDoc, CollaborationActionType actionType,
      CollaborationFollowupActionType  followupActionType, string comments) 
        {
            var actionurl = _baseUri + String.Format(AddActivityServiceUrl, revitDoc.A360ProjectId, revitDoc.ModelId, actionType, followupActionType, revitDoc.ModelName.EncodeQueryString());

            try
            {
                // The comments are converted with ObjToJson and sent as the POST body.
                string content = comments.ObjToJson();
                 
                //comment and details are all comments here
                String returnStr = SecureHttpClient.DoHttpRequest(new Uri(actionurl), "POST", content, _oauthProvider);

                // As in SetActiveModel, a non-empty response means success.
                return !string.IsNullOrEmpty(returnStr);
            }
            catch (System.Net.WebException)
            {
                return false;
            }
        }

    }
}

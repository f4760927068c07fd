// Stands in for the management client library, which no registry serves.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Newtonsoft.Json;

namespace Autodesk.RevitServer.Management.Client
{
    public delegate AuthenticationHeaderValue SignRequestMethod(IRequest request);

    public interface IProjectClient
    {
        Task<Project> Get(IRequest request);
    }

    public interface IModelClient
    {
        Task<IEnumerable<Model>> GetAll(IModelRequest request);
    }

    /// <summary>
    /// Creates the clients; they GET from the management server named by the setting
    /// MANAGEMENT_SERVICE_URI, each request signed by SignRequest.
    /// </summary>
    public class ManagementClientFactory
    {
        private static readonly HttpClient Http = new HttpClient();
        private static string _productInformation = string.Empty;

        public static SignRequestMethod SignRequest { get; set; }

        /// <summary>
        /// Adds a product to the User-Agent of every request.
        /// </summary>
        public static void AddProductInformation(string productName, string productVersion)
        {
            _productInformation = (_productInformation + " " + productName + "/" + productVersion).Trim();
        }

        public IProjectClient CreateProjectClient()
        {
            return new ProjectClient();
        }

        public IModelClient CreateModelClient()
        {
            return new ModelClient();
        }

        /// <summary>
        /// A failed request ends in a faulted task.
        /// </summary>
        internal static async Task<T> Get<T>(IRequest request, string path)
        {
            request.UnsignedUri = new Uri(Environment.GetEnvironmentVariable("MANAGEMENT_SERVICE_URI").TrimEnd('/') + path);
            HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, request.UnsignedUri);
            message.Headers.Authorization = SignRequest(request);
            message.Headers.TryAddWithoutValidation("User-Agent", _productInformation);
            HttpResponseMessage response = await Http.SendAsync(message).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
        }

        private class ProjectClient : IProjectClient
        {
            public Task<Project> Get(IRequest request)
            {
                return Get<Project>(request, "/projects/" + request.Project.Id);
            }
        }

        private class ModelClient : IModelClient
        {
            public Task<IEnumerable<Model>> GetAll(IModelRequest request)
            {
                return Get<IEnumerable<Model>>(request, "/projects/" + request.Project.Id + "/models");
            }
        }
    }
}

/*
 * Runs xUnit tests of the SDK clients and the OAuth signer against the StandIn server.
 * StandInFixture is built once for the class; its constructor starts StandIn and points the
 * settings and the facade endpoint at it. Tests then check what StandIn recorded in Received. A
 * second free port with no listener plays the unreachable server. The expected ids, names and
 * settings come from sample.json.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.RevitServer.Management.Client;
using Autodesk.SmartMonkey.SDK;
using Autodesk.SmartMonkey.SDK.Impl;
using Autodesk.SmartMonkey.SDK.Model;
using Newtonsoft.Json.Linq;
using ServiceStandIn;
using SmartMonkey.Common;
using SmartMonkey.Common.Security;
using Xunit;

namespace SmartMonkey.SDK.Tests
{
    /// <summary>
    /// The stand-in for both servers on a free loopback port, with the SDK's settings pointing at it.
    /// </summary>
    public class StandInFixture
    {
        /// <summary>
        /// FreePort only guarantees the port was free when probed. Nothing ever binds ClosedSite,
        /// so connections to it are refused.
        /// </summary>
        public readonly string Site = "http://127.0.0.1:" + FreePort();
        public readonly string ClosedSite = "http://127.0.0.1:" + FreePort();
        public readonly StandIn StandIn;

        public StandInFixture()
        {
            // HttpListener prefixes must end in '/'.
            StandIn = new StandIn(Site + "/", "sample.json");
            // Serve loops forever, so its task is discarded to let the constructor return while
            // requests are answered in the background.
            _ = StandIn.Serve();
            // The management client reads MANAGEMENT_SERVICE_URI on each request, and OAuthHelper
            // reads the key and secret on each signing. The signature test below relies on the
            // values "key" and "secret".
            Environment.SetEnvironmentVariable("MANAGEMENT_SERVICE_URI", Site);
            Environment.SetEnvironmentVariable("SMARTMONKEY_CONSUMER_KEY", "key");
            Environment.SetEnvironmentVariable("SMARTMONKEY_CONSUMER_SECRET", "secret");
            ServiceClientFacade.SetSMKEndPoint(Site);
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class SdkTests : IClassFixture<StandInFixture>
    {
        private static readonly Guid ProjectId = Guid.Parse("6f1c2e8a-4b7d-4c1e-9a3f-2d5e8b7c1a90");
        private readonly StandInFixture _fixture;

        public SdkTests(StandInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Picks the newest record whose path ends with pathEnd; Last throws when there is none.
        /// Received is shared across tests, so this relies on xUnit running a class's tests one at
        /// a time.
        /// </summary>
        private JObject LastReceived(string pathEnd)
        {
            return _fixture.StandIn.Received.Last(r => ((string)r["Path"]).EndsWith(pathEnd));
        }

        private static RevitDoc Doc()
        {
            return new RevitDoc { ProjectId = ProjectId, A360ProjectId = "a360.project.1001", ModelId = "0c9d8e7f-1a2b-4c3d-8e9f-a0b1c2d3e4f5", ModelName = "Tower A.rvt" };
        }

        [Fact]
        public void FacadeRefusesAnEmptySiteAndANullProvider()
        {
            ServiceClientFacade.SetSMKEndPoint("");
            Assert.Throws<ArgumentException>(() => ServiceClientFacade.GetCollaborationClient());
            ServiceClientFacade.SetSMKEndPoint(_fixture.Site);
            Assert.Throws<ArgumentException>(() => ServiceClientFacade.SetOAuthProvider(null));
        }

        [Fact]
        public void SetActiveModelPostsTheModelAndIsFalseWhenUnreachable()
        {
            // For these POSTs StandIn echoes its record, in which query parameters are top-level
            // fields. The test expects userId to carry A360ProjectId, fileId the ModelId and
            // centralFileName the ModelName.
            Assert.True(ServiceClientFacade.GetCollaborationClient().SetActiveModel(Doc()));
            JObject got = LastReceived("/setActiveModel");
            Assert.Equal(new[] { "POST", "a360.project.1001", "0c9d8e7f-1a2b-4c3d-8e9f-a0b1c2d3e4f5", "Tower A.rvt" },
                new[] { "Method", "userId", "fileId", "centralFileName" }.Select(name => (string)got[name]));

            // With the connection refused, SetActiveModel gives false rather than throwing.
            Assert.False(new CollaborationClient(_fixture.ClosedSite, new MonkeyOAuthProvider()).SetActiveModel(Doc()));
        }

        [Fact]
        public void AddActivitityPostsBothTypesAndTheCommentsAsJson()
        {
            Assert.True(ServiceClientFacade.GetCollaborationClient().AddActivitity(Doc(), CollaborationActionType.Comment, CollaborationFollowupActionType.Reload, "Check level 3"));
            JObject got = LastReceived("/addCollaborationActivity");
            // Both enum names and the model name travel as query parameters. The comment is sent
            // as the JSON body, hence the quotes in "\"Check level 3\"".
            Assert.Equal(new[] { "Comment", "Reload", "Tower A.rvt", "\"Check level 3\"" },
                new[] { "actionType", "followupActionType", "activeCentralModelName", "Body" }.Select(name => (string)got[name]));
        }

        [Fact]
        public void GetNotConfigReadsTheSettingsAndIsNullWhenUnreachable()
        {
            NotProps props = ServiceClientFacade.GetNotPropsClient().GetNotConfig();
            Assert.Equal(new[] { "https://notifications.example/", "sample-subscribe-key", "sample-cipher", "smartmonkey.sample" },
                new[] { props.BaseUri, props.SubscribeKey, props.SubscribeCipher, props.ChannelNamespace });

            // An unreachable server gives null rather than an exception.
            Assert.Null(new NotPropsClient(_fixture.ClosedSite, new MonkeyOAuthProvider()).GetNotConfig());
        }

        [Fact]
        public void MapA360ProjectIdCachesTheFirstExternalIdAndIsEmptyOtherwise()
        {
            IA360Adapter adapter = ServiceClientFacade.GetA360Adapter();
            // The first lookup asks the management server. The second must come from the cache, so
            // the count of received requests must not grow.
            Assert.Equal("a360.project.1001", adapter.MapA360ProjectId(ProjectId));
            int asked = _fixture.StandIn.Received.Count;
            Assert.Equal("a360.project.1001", adapter.MapA360ProjectId(ProjectId));
            Assert.Equal(asked, _fixture.StandIn.Received.Count);

            // Guid.Empty gives an empty string without sending any request. An unknown project
            // gets a 404 from StandIn and also yields an empty string.
            Assert.Equal(string.Empty, adapter.MapA360ProjectId(Guid.Empty));
            Assert.Equal(asked, _fixture.StandIn.Received.Count);
            Assert.Equal(string.Empty, adapter.MapA360ProjectId(Guid.NewGuid()));

            // Two callers that both miss the cache: each is held in signing until the other has
            // also passed the cache check, so both store the mapping.
            SignRequestMethod sign = ManagementClientFactory.SignRequest;
            // Each SignalAndWait blocks until both tasks are signing, which happens after each has
            // missed the cache. The 10-second timeout lets a lone caller continue, since
            // SignalAndWait then returns false.
            using (Barrier bothAsked = new Barrier(2))
            {
                // SignRequest is static and shared with every test, so the original delegate is
                // kept and put back in the finally block.
                ManagementClientFactory.SignRequest = request => { bothAsked.SignalAndWait(TimeSpan.FromSeconds(10)); return sign(request); };
                try
                {
                    Guid other = Guid.Parse("b2a1c3d4-e5f6-4a7b-8c9d-0e1f2a3b4c5d");
                    Task<string>[] both = { Task.Run(() => adapter.MapA360ProjectId(other)), Task.Run(() => adapter.MapA360ProjectId(other)) };
                    // Both callers, racing on the same uncached project, must get the same
                    // mapping.
                    Assert.Equal(new[] { "a360.project.1002", "a360.project.1002" }, Task.WhenAll(both).Result);
                }
                finally
                {
                    ManagementClientFactory.SignRequest = sign;
                }
            }
        }

        [Fact]
        public void GetAllModelsListsTheProjectsModelsAndIsEmptyOnFailure()
        {
            IA360Adapter adapter = ServiceClientFacade.GetA360Adapter();
            var models = adapter.GetAllModels(ProjectId);
            // The models come from sample.json in order. An unknown project gives a faulted
            // request, which the adapter turns into an empty list.
            Assert.Equal(new[] { "Tower A.rvt", "Tower B.rvt" }, models.Select(doc => doc.ModelName));
            Assert.Equal("5e4d3c2b-1a09-4f8e-9d7c-6b5a4f3e2d1c", models[1].ModelId);

            Assert.Empty(adapter.GetAllModels(Guid.NewGuid()));
        }

        [Fact]
        public void AddProductInfoGoesWithManagementRequests()
        {
            IA360Adapter adapter = ServiceClientFacade.GetA360Adapter();
            adapter.AddProductInfo("SdkTests", "2.1");
            adapter.GetAllModels(ProjectId);
            // Product information is appended to a static string, so the User-Agent may hold
            // earlier entries too; hence Contains rather than Equal.
            Assert.Contains("SdkTests/2.1", (string)LastReceived("/models")["UserAgent"]);
        }

        [Fact]
        public void EveryRequestCarriesTheOAuthHeader()
        {
            ServiceClientFacade.GetNotPropsClient().GetNotConfig();
            ServiceClientFacade.GetA360Adapter().GetAllModels(ProjectId);
            // oauth_consumer_key comes first because the header's names are sorted ordinally.
            Assert.All(new[] { LastReceived("/notconfig"), LastReceived("/models") },
                got => Assert.StartsWith("OAuth oauth_consumer_key=\"key\"", (string)got["Authorization"]));
        }

        [Fact]
        public void OAuthHeaderSignsTheQueryWithHmacSha1()
        {
            // The URI mixes a capitalized host, a non-default port, a repeated name and an escaped
            // space, to exercise each normalization step.
            string header = new MonkeyOAuthProvider().GenerateOAuthHeader(new Uri("http://Service.Test:8080/path?b=2&a=x%20y&a=1"), "POST");

            var oauth = Regex.Matches(header, "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            // The expected string has the host lowercased and the query ordered a=1 before
            // a=x%2520y ('1' sorts before 'x'), then b=2 and the oauth_ values. The nonce and
            // timestamp are taken from the header itself.
            string baseString = "POST&http%3A%2F%2Fservice.test%3A8080%2Fpath&a%3D1%26a%3Dx%2520y%26b%3D2%26oauth_consumer_key%3Dkey%26oauth_nonce%3D"
                + oauth["oauth_nonce"] + "%26oauth_signature_method%3DHMAC-SHA1%26oauth_timestamp%3D" + oauth["oauth_timestamp"] + "%26oauth_version%3D1.0";
            Assert.Equal(Convert.ToBase64String(HMACSHA1.HashData(Encoding.UTF8.GetBytes("secret&"), Encoding.UTF8.GetBytes(baseString))), oauth["oauth_signature"]);
            // The header holds exactly the six oauth_ names; the query's a and b appear only in
            // the signature.
            Assert.Equal(new[] { "oauth_consumer_key", "oauth_nonce", "oauth_signature", "oauth_signature_method", "oauth_timestamp", "oauth_version" }, oauth.Keys.OrderBy(k => k));
        }
    }
}

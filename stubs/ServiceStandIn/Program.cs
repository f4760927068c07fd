// Stands in for the web service and the management server that the SDK talks to; not the real servers.
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

await new ServiceStandIn.StandIn(args[0], args[1]).Serve();

namespace ServiceStandIn
{
    /// <summary>
    /// Answers the SDK's requests from the data file it holds in memory.
    /// </summary>
    public class StandIn
    {
        private const string WorkSharing = "/Services/WorkSharingService.svc/json/";
        private readonly JObject _data;
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>
        /// Every request it got: method, path, query parameters, User-Agent, Authorization and body.
        /// </summary>
        public readonly List<JObject> Received = new List<JObject>();

        public StandIn(string prefix, string dataFile)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            _listener.Prefixes.Add(prefix);
            _listener.Start();
        }

        public async Task Serve()
        {
            while (true)
            {
                Answer(await _listener.GetContextAsync());
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            JObject got = new JObject { ["Method"] = request.HttpMethod, ["Path"] = path, ["UserAgent"] = request.UserAgent, ["Authorization"] = authorization, ["Body"] = body };
            foreach (string name in request.QueryString)
            {
                got[name] = request.QueryString[name];
            }
            Received.Add(got);
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} User-Agent: {request.UserAgent} {body}");

            string[] parts = path.Trim('/').Split('/');
            JToken project = parts[0] == "projects" && parts.Length > 1
                ? _data["Projects"].FirstOrDefault(p => string.Equals((string)p["Id"], parts[1], StringComparison.OrdinalIgnoreCase))
                : null;
            bool get = request.HttpMethod == "GET";
            JToken answer = null;
            if (!authorization.StartsWith("OAuth ") || !authorization.Contains("oauth_signature="))
            {
                context.Response.StatusCode = 401;
            }
            else if (get && path == "/Services/SystemService.svc/json/notconfig")
            {
                answer = _data["NotConfig"];
            }
            else if (request.HttpMethod == "POST" && (path == WorkSharing + "setActiveModel" || path == WorkSharing + "addCollaborationActivity"))
            {
                answer = got;
            }
            else if (get && project != null && parts.Length == 2)
            {
                answer = new JObject { ["Id"] = project["Id"], ["ExternalServices"] = project["ExternalServices"] };
            }
            else if (get && project != null && parts.Length == 3 && parts[2] == "models")
            {
                answer = project["Models"];
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer == null ? string.Empty : answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}

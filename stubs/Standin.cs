// Stand-in, not the real services: a small local replacement for the identity service, object
// storage and the backup API that Dorrevio's code calls, serving the records of a JSON data file.
// Run: dotnet run stubs/Standin.cs -- http://127.0.0.1:8088/ stubs/sample.json
#nullable disable
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class Standin
{
    public static void Main(string[] args)
    {
        Start(args[0], args[1]);
        Console.WriteLine($"Stand-in listening on {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Serves the data file on the URL prefix from a background thread.
    /// </summary>
    public static void Start(string prefix, string dataPath)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataPath));
        var tokens = new ConcurrentDictionary<string, JsonNode>();
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var context = listener.GetContext();
                int status;
                JsonNode body;
                try
                {
                    (status, body) = Answer(data, tokens, context.Request);
                }
                catch (Exception ex)
                {
                    (status, body) = (500, JsonValue.Create(ex.Message));
                }
                Console.WriteLine($"{status} {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}");
                var bytes = Encoding.UTF8.GetBytes(body?.ToJsonString() ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    static bool Flag(JsonNode node, string name)
    {
        return (bool?)node?[name] ?? false;
    }

    static (int, JsonNode) Answer(JsonNode data, ConcurrentDictionary<string, JsonNode> tokens, HttpListenerRequest request)
    {
        var path = request.Url.AbsolutePath.Trim('/').Split('/');
        var users = data["users"].AsArray();
        tokens.TryGetValue(request.Headers["X-Auth-Token"] ?? "", out var caller);
        if (path.Length == 2 && path[0] == "identity" && path[1] == "tokens")
        {
            // Password sign-in, or sign-in on behalf of a user with a service user's token.
            var user = users.FirstOrDefault(u => (string)u["name"] == request.Headers["X-Auth-User"]);
            var key = request.Headers["X-Auth-Key"];
            if (user == null || !(key != null ? (string)user["password"] == key : Flag(caller, "service")))
            {
                return (401, null);
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = user;
            return (200, new JsonObject { ["authToken"] = token, ["cloudFilesToken"] = token, ["keystoneUserId"] = (string)user["id"], ["hasAdminRole"] = Flag(user, "admin") });
        }
        if (caller == null)
        {
            return (401, null);
        }
        if (path.Length == 4 && path[0] == "identity" && path[1] == "users" && path[3] == "admin")
        {
            var account = users.FirstOrDefault(u => (string)u["id"] == path[2])?["account"]?.ToString();
            var admin = users.FirstOrDefault(u => u["account"].ToString() == account && Flag(u, "admin"));
            return admin == null ? (404, null) : (200, new JsonObject { ["username"] = (string)admin["name"] });
        }
        if (path.Length == 3 && path[0] == "storage")
        {
            // Only an admin of the account that owns the container may read it.
            var container = data["containers"].AsArray().FirstOrDefault(c => c["account"].ToString() == path[1] && (string)c["name"] == path[2]);
            if (container == null)
            {
                return (404, null);
            }
            if (!Flag(caller, "admin") || caller["account"].ToString() != path[1])
            {
                return (401, null);
            }
            var sizes = container["objects"].AsArray().Select(o => (long)o).ToList();
            return (200, new JsonObject { ["count"] = sizes.Count, ["bytes"] = sizes.Sum() });
        }
        if (path.Length > 3 && path[0] == "backup")
        {
            // backup/{version}/{backup/report, backup-configuration or agent}/{id}
            var records = data["backupApi"][string.Join("/", path[2..^1])]?.AsArray();
            var record = records?.FirstOrDefault(r => r["id"].ToString() == path[^1]);
            return record == null ? (404, null) : (200, record);
        }
        return (404, null);
    }
}

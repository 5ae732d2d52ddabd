// Stand-in for the game's web API: one player, seeded from seed.json and kept in memory, served over
// HttpListener on the loopback address it is given.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServer;

public sealed class Server : IDisposable
{
    readonly HttpListener listener = new();
    readonly string address;

    /// <summary>The player: token, data, and the owned cars by name and level.</summary>
    public JsonObject Player { get; } = JsonNode.Parse(Resource("seed.json")).AsObject();

    public Server(string address)
    {
        this.address = address;
        listener.Prefixes.Add(address);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose() => listener.Close();

    static byte[] Resource(string name)
    {
        using Stream stream = typeof(Server).Assembly.GetManifestResourceStream("GameServer." + name);
        using MemoryStream copy = new();
        stream.CopyTo(copy);
        return copy.ToArray();
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            (int status, byte[] body) = Answer(context.Request);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    (int, byte[]) Answer(HttpListenerRequest request)
    {
        string path = request.Url.AbsolutePath;
        JsonObject data = Player["data"].AsObject();
        if (request.HttpMethod == "GET" && path.StartsWith("/images/")) return (200, Resource("avatar.png"));
        if (request.Headers["Authorization"] != "Bearer " + (string)Player["token"]) return Json(401, "unauthorized");
        if (request.HttpMethod == "GET" && path == "/api/player")
        {
            JsonNode answer = data.DeepClone();
            answer["img_url"] = address + (string)data["img_url"];
            return (200, Encoding.UTF8.GetBytes(answer.ToJsonString()));
        }
        if (request.HttpMethod == "GET" && path == "/api/garage")
            return (200, Encoding.UTF8.GetBytes(new JsonObject { ["cars"] = Player["cars"].DeepClone() }.ToJsonString()));
        if (request.HttpMethod == "POST" && path.StartsWith("/api/profile/"))
        {
            if (path["/api/profile/".Length..] != (string)data["_id"]) return Json(404, "unknown player");
            string form = new StreamReader(request.InputStream).ReadToEnd();
            data["username"] = HttpUtility.ParseQueryString(form)["username"];
            return Json(200, "ok");
        }
        return Json(404, "not found");
    }

    static (int, byte[]) Json(int status, string result) =>
        (status, Encoding.UTF8.GetBytes(new JsonObject { ["result"] = result }.ToJsonString()));
}

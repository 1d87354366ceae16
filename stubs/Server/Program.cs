// Replacement for the app's servers (stubs/Server): the entry point: the HTTP proxy that answers by Host and path.
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace EllavioServer;

// The replacement for the app's servers, one process on 127.0.0.1. The app keeps its real URLs and
// reaches this server as its HTTP proxy, so requests arrive in absolute form
// ("POST http://api.mall.example/v1/index/LoginInfo HTTP/1.1"); Kestrel takes that target as it is
// (Request.Host = api.mall.example, Path = /v1/index/LoginInfo). A ws:// connection through a proxy
// starts with "CONNECT newchatapi.example:34568": Kestrel hands it to us as a request with method
// CONNECT; we answer 200 with Content-Length 0 and the connection stays open for the request that
// follows on it (the websocket upgrade, in origin form with its Host header).
//
//   dotnet run --project stubs/Server -- <port> [<datadir>]
//
// Tests start it in-process: ServerHost.Start(0, dir) picks a free port (host.Port, host.ProxyUri).

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 8090;
        if (args.Length > 0 && !int.TryParse(args[0], out port))
        {
            Console.Error.WriteLine("usage: Server <port> [<datadir>]");
            return 2;
        }
        string dir = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "ellavio-server-" + Guid.NewGuid().ToString("N")[..8]);
        using var host = ServerHost.Start(port, dir);
        Console.WriteLine($"ellavio server on http://127.0.0.1:{host.Port} (use it as the HTTP proxy), data in {host.DataDir}");
        host.WaitForShutdown();   // Ctrl+C / SIGTERM
        Console.WriteLine("ellavio server stopped");
        return 0;
    }
}

/// <summary>A running server. Start(port, dataDir): port 0 = any free loopback port.</summary>
public sealed class ServerHost : IDisposable
{
    WebApplication app;
    public Store Store { get; }
    public int Port { get; private set; }
    public string DataDir => Store.DataDir;
    /// <summary>Give this to the app's HttpClient as its proxy (HttpClient.DefaultProxy = new WebProxy(ProxyUri)).</summary>
    public Uri ProxyUri => new($"http://127.0.0.1:{Port}");
    public ChatHub Chat { get; } = new();

    /// <summary>The SMS code last sent to the mobile and not yet used (null if none).</summary>
    public string SmsCode(string mobile) => Store.SmsCode(mobile);
    /// <summary>The image captcha last drawn for the mobile and not yet used (null if none).</summary>
    public string Captcha(string mobile) => Store.Captcha(mobile);

    ServerHost(Store store)
    {
        Store = store;
    }

    public static ServerHost Start(int port, string dataDir)
    {
        var host = new ServerHost(new Store(dataDir));
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
        builder.Logging.ClearProviders();
        builder.Logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(5));
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        var app = host.app = builder.Build();
        app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });
        app.Run(ctx => Router.Handle(ctx, host));
        app.Lifetime.ApplicationStopping.Register(() => host.Chat.CloseAll());
        app.StartAsync().GetAwaiter().GetResult();
        var addr = app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
            .Features.Get<IServerAddressesFeature>().Addresses.First();
        host.Port = new Uri(addr).Port;
        return host;
    }

    /// <summary>Blocks until the process is told to stop (Ctrl+C, SIGTERM) or Stop is called.</summary>
    public void WaitForShutdown() => app.WaitForShutdownAsync().GetAwaiter().GetResult();

    public void Stop() => StopAsync().GetAwaiter().GetResult();
    int stopped;
    public async Task StopAsync()
    {
        if (Interlocked.Exchange(ref stopped, 1) == 1) return;
        await app.StopAsync();
        await app.DisposeAsync();
    }
    public void Dispose() => Stop();
}

/// <summary>One request: the form/query values, the store, the caller.</summary>
public sealed class Call
{
    public HttpContext Http { get; init; }
    public ServerHost Host { get; init; }
    public Store Store => Host.Store;
    public StoreData Data => Host.Store.Data;
    public Dictionary<string, string> Args { get; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Set by a handler that changed the store; the router saves it.</summary>
    public bool Dirty { get; set; }
    /// <summary>HTTP status of the JSON reply (the app's servers answer 200; the chat server 401 to a bad token).</summary>
    public int HttpStatus { get; set; } = 200;

    /// <summary>A form or query value, trimmed; "" when absent.</summary>
    public string this[string key] => Args.TryGetValue(key, out var v) ? (v ?? "").Trim() : "";
    public bool Has(string key) => Args.ContainsKey(key);
    /// <summary>A form or query value as a number; fallback when absent or no number.</summary>
    public int Int(string key, int fallback = 0) => int.TryParse(this[key], out var v) ? v : fallback;
    /// <summary>The rows of the page the value "page" names (from 1), size rows a page.</summary>
    public IEnumerable<T> Page<T>(IEnumerable<T> rows, int size) => rows.Skip((Math.Max(1, Int("page")) - 1) * size).Take(size);
    public string Header(string name) => Http.Request.Headers[name].ToString();

    /// <summary>The user the headers uid and tokenid (the chat server's: token) name, if the token is theirs.</summary>
    public User Caller(string tokenHeader = "tokenid")
    {
        var token = Header(tokenHeader);
        if (!int.TryParse(Header("uid"), out var uid) || string.IsNullOrEmpty(token)) return null;
        var u = Store.UserById(uid);
        return u != null && u.Tokenid == token && u.State == 1 ? u : null;
    }
}

/// <summary>The app's reply convention.</summary>
public static class R
{
    public static JsonObject Ok(JsonNode data = null) => new() { ["status"] = 1, ["data"] = data };
    public static JsonObject Fail(string error) => new() { ["status"] = 0, ["error"] = error };
    public const string NotLoggedIn = "请先登录";

    public static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static Task Write(HttpContext ctx, JsonNode body, int status = 200)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        return ctx.Response.WriteAsync(body.ToJsonString(Options), Encoding.UTF8);
    }

    /// <summary>A file's bytes (picture, sound) as the reply.</summary>
    public static async Task Send(HttpContext ctx, byte[] bytes, string type)
    {
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength = bytes.Length;
        await ctx.Response.Body.WriteAsync(bytes);
    }

    /// <summary>A plain HTML page (title encoded, body as given) as the reply.</summary>
    public static Task Html(HttpContext ctx, string title, string body) => Send(ctx, Encoding.UTF8.GetBytes(
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>"), "text/html; charset=utf-8");
}

/// <summary>Routes a request by Host and path to its handler.</summary>
public static class Router
{
    // JSON handlers, keyed "host/controller/action" in lower case; run under the store lock.
    static readonly Dictionary<string, Func<Call, JsonNode>> Json = new(StringComparer.OrdinalIgnoreCase);
    // Handlers that write the response themselves (images, websocket).
    static readonly Dictionary<string, Func<Call, Task>> Raw = new(StringComparer.OrdinalIgnoreCase);

    public const string Api = "api.mall.example";          // /v1/{c}/{a}
    public const string Texture = "textureapi.mall.example"; // /{c}
    public const string Image = "api.example";              // /v1/image/...
    public const string ChatHost = "newchatapi.example";    // :34568/v1/message/...
    public const string Tts = "tsn.baidu.com";              // /text2audio

    static Router()
    {
        VerificationApi.Register();
        UserApi.Register();
        CircleApi.Register();
        MyApi.Register();
        ChatApi.Register();
        UploadApi.Register();
        Images.Register();
        ToolApi.Register();
        EntdirApi.Register();
        TextureApi.Register();
        ContractApi.Register();
        NewsApi.Register();
        CollectApi.Register();
        AppInfoApi.Register();
        DynamicApi.Register();
    }

    public static void Add(string host, string route, Func<Call, JsonNode> handler) => Json[host + "/" + route] = handler;
    /// <summary>route "a/*": every path under a/ on the host.</summary>
    public static void AddRaw(string host, string route, Func<Call, Task> handler) => Raw[host + "/" + route] = handler;

    /// <summary>"controller/action" of the request on its host, or null.</summary>
    static string RouteOf(string host, string path)
    {
        path = path.Trim('/');
        string Strip(string prefix) =>
            path.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase) ? path[(prefix.Length + 1)..] : null;
        return host switch
        {
            Api => Strip("v1"),
            ChatHost => Strip("v1"),
            Image => Strip("v1"),
            _ => path,
        };
    }

    public static async Task Handle(HttpContext ctx, ServerHost host)
    {
        var req = ctx.Request;
        if (HttpMethods.IsConnect(req.Method))
        {
            // A tunnel for ws://: the next request on this connection is the real one.
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentLength = 0;
            return;
        }
        var hostName = req.Host.Host.ToLowerInvariant();
        var route = RouteOf(hostName, req.Path.Value ?? "");
        var call = new Call { Http = ctx, Host = host };
        foreach (var q in req.Query) call.Args[q.Key] = q.Value.ToString();
        if (req.HasFormContentType)
        {
            var form = await req.ReadFormAsync();
            foreach (var f in form) call.Args[f.Key] = f.Value.ToString();
        }

        var key = hostName + "/" + route;
        if (route != null && (Raw.TryGetValue(key, out var raw) || Raw.TryGetValue(hostName + "/" + route.Split('/')[0] + "/*", out raw)))
        {
            await raw(call);
            return;
        }
        if (route == null || !Json.TryGetValue(key, out var handler))
        {
            Console.WriteLine($"404 {req.Method} {hostName}{req.Path}");
            await R.Write(ctx, R.Fail("接口不存在: " + hostName + req.Path), 404);
            return;
        }
        JsonNode reply;
        try
        {
            lock (host.Store.Sync)
            {
                reply = handler(call);
                if (call.Dirty) host.Store.Save();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine($"500 {hostName}{req.Path}: {e}");
            await R.Write(ctx, R.Fail("服务器错误"), 500);
            return;
        }
        await R.Write(ctx, reply, call.HttpStatus);
    }
}

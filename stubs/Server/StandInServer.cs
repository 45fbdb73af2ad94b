// Stand-in for the PrisaNex backend: start and stop, the action endpoints, request arguments and the reply envelope.
using System.Globalization;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>A running stand-in server. Start it with <see cref="Start"/>, stop it with <see cref="Stop"/>.</summary>
    public sealed class StandInServer : IDisposable
    {
        readonly WebApplication app;

        public int Port { get; }
        /// <summary>The server root with a trailing "/", as the app's PRISANEX_SERVER setting names it.</summary>
        public string BaseUrl => $"http://127.0.0.1:{Port}/";
        /// <summary>Every mail and text message the server has sent.</summary>
        public Outbox Outbox => Store.Outbox;
        /// <summary>The in-memory data (users, possessions, messages...).</summary>
        public Store Store { get; }

        StandInServer(WebApplication app, Store store, int port) { this.app = app; Store = store; Port = port; }

        /// <summary>Starts a server on 127.0.0.1:<paramref name="port"/> (0 picks a free port) with the data of seed.json.</summary>
        public static StandInServer Start(int port = 0, string seedPath = null)
        {
            var store = new Store(Seed.Load(seedPath));
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(StandInServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(k => { k.Listen(IPAddress.Loopback, port); k.Limits.MaxRequestBodySize = 64 * 1024 * 1024; });
            var app = builder.Build();

            var api = new Api(app, store);
            AccountApi.Map(api);
            PackagesApi.Map(api);
            PossessionsApi.Map(api);
            MessagesApi.Map(api);
            Pages.Map(app, store);

            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new StandInServer(app, store, new Uri(address).Port);
        }

        public void Stop() => app.StopAsync().GetAwaiter().GetResult();

        public void Dispose()
        {
            Stop();
            ((IDisposable)app).Dispose();
        }

        /// <summary>Keeps the host off the console's Ctrl+C and SIGTERM: whoever starts the server stops it.</summary>
        sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }
    }

    /// <summary>The reply envelope of every action: {"ErrorCode", "ErrorMessage", "Data"}.</summary>
    public sealed class Reply
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; } = "";
        public object Data { get; set; }

        public static Reply Ok(object data) => new Reply { Data = data };
        public static Reply Fail(string message, int code = 3) => new Reply { ErrorCode = code, ErrorMessage = message };
        public static readonly string SessionEnded = "Your session has ended. Please sign in again.";
    }

    /// <summary>Maps each action under /api/ and /tackapi/, for GET and POST.</summary>
    public sealed class Api
    {
        static readonly JsonSerializerSettings Json = new() { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };
        readonly WebApplication app;
        readonly Store store;
        public Api(WebApplication app, Store store) { this.app = app; this.store = store; }

        /// <summary>An action that needs no session.</summary>
        public void Public(string action, Func<Req, Reply> handler) => Map(action, false, handler);
        /// <summary>An action that answers ErrorCode 2 without a valid session token.</summary>
        public void Session(string action, Func<Req, Reply> handler) => Map(action, true, handler);

        void Map(string action, bool needsSession, Func<Req, Reply> handler)
        {
            foreach (var prefix in new[] { "api", "tackapi" })
                app.MapMethods($"/{prefix}/{action}", new[] { "GET", "POST" }, async (HttpContext ctx) =>
                {
                    var req = await Req.Read(ctx, store);
                    Reply reply;
                    lock (store)
                    {
                        req.User = store.UserOfToken(req.Token);
                        try
                        {
                            reply = needsSession && req.User == null ? Reply.Fail(Reply.SessionEnded, 2) : handler(req);
                        }
                        catch (BadArgument e) { reply = Reply.Fail(e.Message); }
                        catch (Exception e)
                        {
                            Console.Error.WriteLine($"[server error in {action}] {e}");
                            reply = Reply.Fail("The server could not do this: " + e.Message);
                        }
                    }
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    await ctx.Response.WriteAsync(JsonConvert.SerializeObject(reply, Json));
                });
        }
    }

    public sealed class BadArgument : Exception { public BadArgument(string message) : base(message) { } }

    /// <summary>A request's arguments, read by name case-insensitively from the query string and the JSON body merged.</summary>
    public sealed class Req
    {
        readonly Dictionary<string, JToken> args = new(StringComparer.OrdinalIgnoreCase);
        public Store Store { get; private init; }
        public string Token { get; private init; }
        /// <summary>The signed-in user of the request's Bearer token, or null.</summary>
        public User User { get; set; }
        /// <summary>The server root as the app reached it, with a trailing "/".</summary>
        public string Root { get; private init; }

        public static async Task<Req> Read(HttpContext ctx, Store store)
        {
            var auth = ctx.Request.Headers.Authorization.ToString();
            var req = new Req
            {
                Store = store,
                Token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null,
                Root = $"{ctx.Request.Scheme}://{ctx.Request.Host}/",
            };
            using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
            {
                var text = await reader.ReadToEndAsync();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try
                    {
                        if (JToken.Parse(text) is JObject body)
                            foreach (var p in body.Properties()) req.args[p.Name] = p.Value;
                    }
                    catch (JsonException) { }
                }
            }
            foreach (var q in ctx.Request.Query) req.args[q.Key] = new JValue(q.Value.ToString());
            return req;
        }

        public JToken this[string name] => args.TryGetValue(name, out var t) && t.Type != JTokenType.Null ? t : null;
        public bool Has(string name) => this[name] != null;
        public string Str(string name) => Text(this[name]);
        public int Int(string name, int fallback = 0) => Num(this[name]) ?? fallback;
        public int? IntN(string name) => Num(this[name]);
        public decimal? Dec(string name) => Decimal(this[name]);
        public bool Bool(string name) => this[name] is JToken t && (t.Type == JTokenType.Boolean ? (bool)t : bool.TryParse(Text(t), out var b) ? b : Num(t) == 1);
        public byte[] Bytes(string name) => Binary(this[name]);
        public IEnumerable<JObject> Objects(string name) => (this[name] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        public IEnumerable<int> Ints(string name) => (this[name] as JArray)?.Select(Num).Where(n => n.HasValue).Select(n => n.Value) ?? Enumerable.Empty<int>();

        /// <summary>A failure when one of these user-id arguments names another user than the session's (0 or absent is fine).</summary>
        public Reply NotYours(params string[] names)
        {
            foreach (var n in names)
                if (IntN(n) is int id && id != 0 && Store.UserById(id) != User) return Reply.Fail("This request is for another user's account.");
            return null;
        }

        // Token readers, shared with nested objects (pictures in a possession).
        public static JToken Field(JObject o, string name) { var t = o.GetValue(name, StringComparison.OrdinalIgnoreCase); return t?.Type == JTokenType.Null ? null : t; }
        public static string Text(JToken t) => t == null ? null : t.Type == JTokenType.String ? (string)t : t is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : t.ToString(Formatting.None);
        public static int? Num(JToken t) => t == null ? null : t.Type == JTokenType.Integer ? (int)(long)t : t.Type == JTokenType.Float ? (int)(double)t
            : t.Type == JTokenType.Boolean ? ((bool)t ? 1 : 0) : int.TryParse(Text(t)?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : null;
        public static decimal? Decimal(JToken t) => t == null ? null : t.Type is JTokenType.Integer or JTokenType.Float ? (decimal)t
            : decimal.TryParse(Text(t)?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        public static byte[] Binary(JToken t)
        {
            if (t is JArray a) return a.Select(x => (byte)(Num(x) ?? 0)).ToArray();
            var s = Text(t);
            if (string.IsNullOrWhiteSpace(s)) return null;
            try { return Convert.FromBase64String(s.Trim()); } catch (FormatException) { throw new BadArgument("A picture could not be read."); }
        }
    }
}

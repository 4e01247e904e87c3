// Stands in for the Engage auth API (Login, Cognito and Startup paths) and the signed Engage
// reporting API: serves the reporters, figures and latest builds of a data file and keeps push
// settings in memory while it runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace EngageServer
{
    public record Reporter(string OrganisationId, string Locale, string PoolId, string FirstName, string LastName, string Email, string Mobile, string ReporterId, string Password, JsonObject Figures);

    public record Announcement(int Id, DateTime PublishDate, string Subject, string Message);

    public record Data(Dictionary<string, int> LatestBuild, Announcement VersionUpdate, List<Reporter> Reporters);

    public record LoginBody(string OrganisationId, string Email, string Password, string DeviceId);

    public record PushBody(bool Enabled, string PlayerId, JsonNode NotifyMeAt, string OrganisationId, string Email, bool RemovePlayerId);

    public static class Server
    {
        private static readonly JsonSerializerOptions In = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, PropertyNameCaseInsensitive = true };

        // Replies keep the property names as written here.
        private static readonly JsonSerializerOptions Out = new JsonSerializerOptions();

        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "engage-data.json");

        /// <summary>
        /// The server on 127.0.0.1:port (0 picks a free port; read app.Urls after StartAsync).
        /// </summary>
        public static WebApplication Create(string dataFile, int port)
        {
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), In);
            var identities = new ConcurrentDictionary<string, string>();
            var push = new ConcurrentDictionary<string, JsonObject>();
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();

            Reporter Find(string organisation, string email) => data.Reporters.FirstOrDefault(r => r.OrganisationId == organisation && string.Equals(r.Email, email, StringComparison.OrdinalIgnoreCase));
            IResult Envelope(object body) => Results.Json(new { statusCode = 200, body }, Out);
            string Key(string organisation, string email, string player) => $"{organisation}|{email?.ToLowerInvariant()}|{player}";

            // The body when the request carries a valid signature of an issued identity, else null.
            async Task<byte[]> Verify(HttpRequest req)
            {
                // Unlike API Gateway's SigV4 check, the region and service are fixed in this
                // pattern, and x-amz-date is never compared with the clock or with the scope's
                // date. The credential is an identity id issued by Cognito/Lookup, and the secret
                // is the token issued with it.
                var m = Regex.Match(req.Headers.Authorization.ToString(), @"^AWS4-HMAC-SHA256 Credential=([^/]+)/(\d{8}/eu-west-1/execute-api/aws4_request), SignedHeaders=([^,]+), Signature=([0-9a-f]+)$");
                if (!m.Success || !identities.TryGetValue(m.Groups[1].Value, out var secret))
                {
                    return null;
                }
                using var ms = new MemoryStream();
                await req.Body.CopyToAsync(ms);
                var body = ms.ToArray();
                // Canonical request as the app's AWS4RequestSigner builds it.
                var uri = new Uri("http://" + req.Host + req.HttpContext.Features.Get<IHttpRequestFeature>().RawTarget);
                var path = string.Join("/", uri.AbsolutePath.Split('/').Select(Uri.EscapeDataString));
                var query = string.Join("&", uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                    .Select(p => Uri.EscapeDataString(Uri.UnescapeDataString(p[0])) + "=" + (p.Length > 1 ? Uri.EscapeDataString(Uri.UnescapeDataString(p[1])) : "")).Order(StringComparer.Ordinal));
                var signed = m.Groups[3].Value;
                var headers = string.Concat(signed.Split(';').Select(h => h + ":" + (h == "host" ? req.Host.Value : req.Headers[h].ToString()) + "\n"));
                var canonical = req.Method + "\n" + path + "\n" + query + "\n" + headers + "\n" + signed + "\n" + Convert.ToHexStringLower(SHA256.HashData(body));
                var scope = m.Groups[2].Value;
                var toSign = "AWS4-HMAC-SHA256\n" + req.Headers["x-amz-date"] + "\n" + scope + "\n" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)));
                var key = Encoding.UTF8.GetBytes("AWS4" + secret);
                foreach (var part in scope.Split('/'))
                {
                    key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(part));
                }
                return Convert.ToHexStringLower(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(toSign))) == m.Groups[4].Value ? body : null;
            }

            app.MapGet("/Reporter/{env}/Login/Lookup/{email}", (string email) =>
                data.Reporters.Where(r => string.Equals(r.Email, email, StringComparison.OrdinalIgnoreCase)).Select(r => r.OrganisationId).Distinct());

            app.MapPost("/Reporter/{env}/Login/Authenticate", (LoginBody b) =>
            {
                var r = Find(b.OrganisationId, b.Email);
                if (r == null || r.Password != b.Password)
                {
                    return Results.Json(new { status = "Failed" }, Out, statusCode: 401);
                }
                var organisation = new { id = r.OrganisationId, locale = r.Locale, cognito = new { poolId = r.PoolId } };
                return Results.Json(new { status = "Success", reporter = new { organisation, firstName = r.FirstName, lastName = r.LastName, email = r.Email, mobile = r.Mobile, reporterId = r.ReporterId } }, Out);
            });

            app.MapGet("/Reporter/{env}/Cognito/Lookup/{organisation}/{email}", (string organisation, string email) =>
            {
                if (Find(organisation, email) == null)
                {
                    return Results.Json(new { status = "Failed" }, Out, statusCode: 404);
                }
                var identityId = "eu-west-1:" + Guid.NewGuid();
                var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
                identities[identityId] = token;
                return Results.Json(new { status = "Success", identityId, token, provider = "engage" }, Out);
            });

            app.MapGet("/Reporter/{env}/Startup/{platform}/{build:int}", (string platform, int build) =>
                Envelope(new { VersionUpdate = data.LatestBuild.TryGetValue(platform.ToLowerInvariant(), out var latest) && build < latest ? data.VersionUpdate : null }));

            app.MapGet("/Reporter/{env}/Api/{organisation}/{reporter}/{view}", async (HttpContext c, string organisation, string reporter, string view) =>
            {
                if (await Verify(c.Request) == null)
                {
                    return Results.StatusCode(403);
                }
                var figures = data.Reporters.FirstOrDefault(r => r.OrganisationId == organisation && r.ReporterId == reporter)?.Figures[view];
                if (figures == null)
                {
                    return Results.NotFound();
                }
                return Envelope(view == "toplist" ? TopList(figures) : AuthorView(view, figures));
            });

            app.MapGet("/Reporter/{env}/Api/Push/{organisation}/{reporter}/{player}", async (HttpContext c, string organisation, string reporter, string player) =>
            {
                if (await Verify(c.Request) == null)
                {
                    return Results.StatusCode(403);
                }
                return push.TryGetValue(Key(organisation, reporter, player), out var settings) ? Envelope(settings) : Results.NotFound();
            });

            app.MapPut("/Reporter/{env}/Api/Push", async (HttpContext c) =>
            {
                var body = await Verify(c.Request);
                if (body == null)
                {
                    return Results.StatusCode(403);
                }
                var b = JsonSerializer.Deserialize<PushBody>(body, In);
                var key = Key(b.OrganisationId, b.Email, b.PlayerId);
                var settings = new JsonObject { ["enabled"] = b.Enabled, ["playerId"] = b.PlayerId, ["notifyMeAt"] = b.NotifyMeAt?.DeepClone() };
                if (b.RemovePlayerId)
                {
                    push.TryRemove(key, out _);
                }
                else
                {
                    push[key] = settings;
                }
                return Envelope(settings);
            });

            return app;
        }

        // Hourly periods of today (daily) or yesterday, or the seven days ending yesterday (weekly).
        private static DateTime[] Times(string view) => view == "weekly"
            ? Enumerable.Range(0, 7).Select(d => DateTime.Today.AddDays(d - 7)).ToArray()
            : Enumerable.Range(0, 24).Select(h => DateTime.Today.AddDays(view == "daily" ? 0 : -1).AddHours(h)).ToArray();

        // The file's short score list stretched over the periods.
        private static JsonObject Engagement(JsonNode e, DateTime[] times)
        {
            var scores = e["scores"].AsArray();
            var periods = times.Select((t, i) => (JsonNode)new JsonObject { ["period"] = t.ToString("s"), ["value"] = scores[i * scores.Count / times.Length].DeepClone() });
            return new JsonObject { ["current"] = e["current"].DeepClone(), ["periods"] = new JsonArray(periods.ToArray()) };
        }

        private static JsonObject AuthorView(string view, JsonNode figures)
        {
            var times = Times(view);
            var v = figures.DeepClone().AsObject();
            v["type"] = view;
            v["engagement"] = Engagement(figures["engagement"], times);
            v["lastUpdated"] = DateTime.Now.ToString("s");
            v["viewDate"] = times[^1].Date.ToString("s");
            v["startDate"] = times[0].ToString("s");
            v["endDate"] = times[^1].ToString("s");
            return v;
        }

        private static JsonObject TopList(JsonNode figures)
        {
            var list = new JsonObject();
            // A period left out of the file is left out of the reply.
            foreach (var (name, view) in new[] { ("today", "daily"), ("yesterday", "yesterday"), ("lastSevenDays", "weekly") }.Where(p => figures[p.Item1] != null))
            {
                list[name] = new JsonArray(figures[name].AsArray().Select(a =>
                {
                    var article = a.DeepClone().AsObject();
                    article["kpis"]["engagement"] = Engagement(a["kpis"]["engagement"], Times(view));
                    return (JsonNode)article;
                }).ToArray());
            }
            return list;
        }
    }

    public static class Program
    {
        /// <summary>
        /// --port N (default 5080), --data FILE (default engage-data.json beside the program).
        /// </summary>
        public static async Task Main(string[] args)
        {
            var port = 5080;
            var dataFile = Server.DefaultDataFile;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[i + 1]);
                }
                else if (args[i] == "--data")
                {
                    dataFile = args[i + 1];
                }
            }
            var app = Server.Create(dataFile, port);
            await app.StartAsync();
            Console.WriteLine("EngageServer listening on " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
        }
    }
}

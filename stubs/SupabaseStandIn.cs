/*
 * Stand-in for the Supabase project that SupabaseService (src/MainForm.Services.cs) talks to, which is not on these machines.
 * A small HTTP server on 127.0.0.1 serving only what the program calls: the profiles table (GET filtered by
 * email=ilike.X or email=eq.X, PATCH, insert), auth sign-up and password sign-in, and /purchase, a token store page
 * that never takes a payment. Profiles and passwords are kept in memory for as long as it runs.
 * Usage: mono SupabaseStandIn.exe [port]  (54321 by default); point the program at it with SUPABASE_URL.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SupabaseStandIn
{
    public static class Server
    {
        private const string Json = "application/json";
        private static readonly List<JsonObject> Profiles = new List<JsonObject>();
        private static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 54321;
            Start(port);
            Console.WriteLine($"Supabase stand-in listening on http://127.0.0.1:{port}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
            return listener;
        }

        private static void Handle(HttpListenerContext context)
        {
            (int status, string body, string type) answer;
            try
            {
                string requestBody = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (Profiles) answer = Route(context.Request, requestBody);
            }
            catch (Exception ex)
            {
                answer = (400, Error(ex.Message), Json);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer.body);
            context.Response.StatusCode = answer.status;
            context.Response.ContentType = answer.type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static (int, string, string) Route(HttpListenerRequest request, string body)
        {
            string path = request.Url!.AbsolutePath;
            if (request.HttpMethod == "GET" && path == "/purchase")
                return (200, PurchasePage(request.QueryString["email"] ?? ""), "text/html; charset=utf-8");
            // Only the presence of the apikey header is checked, so any value passes, whereas
            // Supabase rejects a key that does not belong to the project.
            if (string.IsNullOrEmpty(request.Headers["apikey"]))
                return (401, Error("No API key found in request"), Json);

            switch (request.HttpMethod + " " + path)
            {
                case "GET /rest/v1/profiles":
                    // Only the email filter is applied and other query parameters such as select
                    // are ignored, so whole rows always come back, unlike PostgREST, which narrows
                    // the columns to those named in select.
                    return (200, new JsonArray(Matching(request).Select(p => p.DeepClone()).ToArray()).ToJsonString(), Json);

                case "PATCH /rest/v1/profiles":
                    JsonObject changes = JsonNode.Parse(body)!.AsObject();
                    foreach (JsonObject profile in Matching(request))
                        foreach (var change in changes) profile[change.Key] = change.Value?.DeepClone();
                    return (204, "", Json);

                case "POST /rest/v1/profiles":
                    JsonObject row = JsonNode.Parse(body)!.AsObject();
                    if (Profiles.Any(p => Text(p, "id") == Text(row, "id") || Text(p, "email").Equals(Text(row, "email"), StringComparison.OrdinalIgnoreCase)))
                        return (409, Error("duplicate key value violates unique constraint \"profiles_pkey\""), Json);
                    Profiles.Add(row);
                    return (201, "", Json);

                case "POST /auth/v1/signup":
                    JsonObject signUp = JsonNode.Parse(body)!.AsObject();
                    if (Text(signUp, "email") == "" || Passwords.ContainsKey(Text(signUp, "email")))
                        return (422, Error("User already registered"), Json);
                    Passwords[Text(signUp, "email")] = Text(signUp, "password");
                    // Sign-up answers with only a fresh id and the email, far less than the user
                    // object Supabase returns.
                    return (200, new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["email"] = Text(signUp, "email") }.ToJsonString(), Json);

                case "POST /auth/v1/token":
                    JsonObject signIn = JsonNode.Parse(body)!.AsObject();
                    if (request.QueryString["grant_type"] != "password" || !Passwords.TryGetValue(Text(signIn, "email"), out string? password) || password != Text(signIn, "password"))
                        return (400, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Invalid login credentials" }.ToJsonString(), Json);
                    // The access token is a random hex string, not a signed JWT, no refresh token
                    // or user comes back, and no later request checks it.
                    return (200, new JsonObject { ["access_token"] = Guid.NewGuid().ToString("N"), ["token_type"] = "bearer", ["expires_in"] = 3600 }.ToJsonString(), Json);
            }
            return (404, Error("Not found: " + request.HttpMethod + " " + path), Json);
        }

        /// <summary>The profiles that the request's email=eq.X or email=ilike.X filter (with % and _ wildcards) selects.</summary>
        private static List<JsonObject> Matching(HttpListenerRequest request)
        {
            string filter = request.QueryString["email"] ?? "";
            if (filter.StartsWith("eq."))
                return Profiles.Where(p => Text(p, "email") == filter.Substring(3)).ToList();
            if (filter.StartsWith("ilike."))
            {
                string pattern = "^" + Regex.Escape(filter.Substring(6)).Replace("%", ".*").Replace("_", ".") + "$";
                return Profiles.Where(p => Regex.IsMatch(Text(p, "email"), pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline)).ToList();
            }
            // Filters other than eq and ilike on email throw here, and Handle turns that into a
            // 400, where PostgREST supports them.
            return filter == "" ? Profiles.ToList() : throw new ArgumentException("Unsupported filter: " + filter);
        }

        private static string Text(JsonObject row, string key) => row[key]?.ToString() ?? "";

        private static string Error(string message) => new JsonObject { ["message"] = message }.ToJsonString();

        private static string PurchasePage(string email)
        {
            return "<html><head><title>ArcadeBox Token Store (stand-in)</title></head><body style=\"font-family:sans-serif\">"
                + "<h1>ArcadeBox Token Store</h1><p>Account: " + WebUtility.HtmlEncode(email) + "</p>"
                + "<p><b>Payment not completed.</b> This store is a stand-in and never takes a payment: no tokens were added.</p>"
                + "</body></html>";
        }
    }
}

// Stand-in for the two outside servers the sync program talks to, for the tests and local runs: the
// vault server (self-hosted REST API under /vault, the cloud platform's identity service and vault
// broker under /platform) and the scanner's REST API v3 under /scanner. Only the endpoints the
// program calls are served. Data comes from data.json (or --data <file>) and is held in memory.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var users = data["users"]!.AsObject();
var serviceUsers = data["serviceUsers"]!.AsObject();
var secrets = data["secrets"]!.AsArray();
var credentials = data["credentials"]!.AsArray();
var tenantId = (string?)data["tenantId"];
// Tokens are kept for the life of the process with no expiry, so the expires_in of 1200 seconds
// sent out is never enforced here, unlike a real OAuth server, where a token stops working once
// that lifetime passes.
var tokens = new ConcurrentDictionary<string, bool>();
var sessions = new ConcurrentDictionary<string, (string User, string MechanismId)>();
var pascalCase = new JsonSerializerOptions();

bool Known(JsonObject accounts, string? name, string? password)
{
    return name != null && accounts[name] is JsonNode stored && (string?)stored == password;
}

bool HasToken(HttpRequest request)
{
    var parts = request.Headers.Authorization.ToString().Split(' ');
    return parts.Length == 2 && parts[0].Equals("Bearer", StringComparison.OrdinalIgnoreCase) && tokens.ContainsKey(parts[1]);
}

string NewToken()
{
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return token;
}

IResult TokenResponse()
{
    return Results.Json(new { access_token = NewToken(), token_type = "bearer", expires_in = 1200 });
}

string? Field(JsonNode secret, string slug)
{
    return (string?)secret["items"]!.AsArray().FirstOrDefault(item => (string?)item!["slug"] == slug)?["itemValue"];
}

JsonNode? ById(JsonArray items, int id)
{
    return items.FirstOrDefault(item => (int)item!["id"]! == id);
}

object SelfLinks(HttpRequest request)
{
    return new[] { new { href = $"{request.Scheme}://{request.Host}{request.Path}", rel = "self" } };
}

// Self-hosted vault
app.MapGet("/vault/api/v1/healthcheck", () => Results.Json(new { healthy = true, databaseHealthy = true }));

app.MapPost("/vault/oauth2/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    return form["grant_type"] == "password" && Known(users, form["username"], form["password"])
        ? TokenResponse()
        : Results.BadRequest(new { error = "invalid_grant" });
});

// Id 0 with secretPath (\Folder\Name, or \Name at the root) finds the secret by its path.
app.MapGet("/vault/api/v1/secrets/{id:int}", (int id, string? secretPath, HttpRequest request) =>
{
    if (!HasToken(request))
    {
        return Results.Unauthorized();
    }
    var secret = id == 0 && secretPath != null
        ? secrets.FirstOrDefault(s => (string?)s!["folderPath"] + "\\" + (string?)s["name"] == secretPath)
        : ById(secrets, id);
    return secret == null ? Results.NotFound() : Results.Json(secret);
});

// Platform
app.MapGet("/platform/health", () => Results.Json(new { healthy = true }));

app.MapPost("/platform/identity/Security/StartAuthentication", (JsonObject body) =>
{
    var user = (string?)body["User"];
    if (user == null || users[user] == null)
    {
        return Results.Json(new { Success = false, Message = "Unknown user" }, pascalCase);
    }
    var sessionId = Guid.NewGuid().ToString("N");
    var mechanismId = Guid.NewGuid().ToString("N");
    sessions[sessionId] = (user, mechanismId);
    var mechanisms = new[] { new { MechanismId = mechanismId, Name = "UP", PromptSelectMech = "Password" } };
    return Results.Json(new { Success = true, Result = new { SessionId = sessionId, TenantId = tenantId, Challenges = new[] { new { Mechanisms = mechanisms } } } }, pascalCase);
});

app.MapPost("/platform/identity/Security/AdvanceAuthentication", (JsonObject body) =>
{
    if (sessions.TryRemove((string?)body["SessionId"] ?? "", out var session) && (string?)body["TenantId"] == tenantId
        && (string?)body["MechanismId"] == session.MechanismId && Known(users, session.User, (string?)body["Answer"]))
    {
        return Results.Json(new { Success = true, Result = new { OAuthTokens = new { access_token = NewToken(), expires_in = 1200 } } }, pascalCase);
    }
    return Results.Json(new { Success = false, Message = "Authentication failed" }, pascalCase);
});

app.MapPost("/platform/identity/api/oauth2/token/xpmplatform", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    return form["grant_type"] == "client_credentials" && Known(serviceUsers, form["client_id"], form["client_secret"])
        ? TokenResponse()
        : Results.Unauthorized();
});

// The default active vault is this server's own /vault.
app.MapGet("/platform/vaultbroker/api/vaults", (HttpRequest request) => HasToken(request)
    ? Results.Json(new { vaults = new[] { new { isDefault = true, isActive = true, type = "Vault", connection = new { url = $"{request.Scheme}://{request.Host}/vault", oAuthProfileId = "" } } } })
    : Results.Unauthorized());

// Scanner: Basic authentication with the account kept in the vault's API-account secret.
var scanner = app.MapGroup("/scanner/api/3").AddEndpointFilter(async (context, next) =>
{
    var account = ById(secrets, (int)data["apiAccountSecretId"]!)!;
    var expected = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(Field(account, "username") + ":" + Field(account, "password")));
    return context.HttpContext.Request.Headers.Authorization == expected ? await next(context) : Results.Unauthorized();
});

scanner.MapGet("/shared_credentials/{id:int}", (int id) => ById(credentials, id) is JsonNode credential ? Results.Json(credential) : Results.NotFound());

scanner.MapPut("/shared_credentials/{id:int}", (int id, JsonObject body, HttpRequest request) =>
{
    var index = credentials.IndexOf(ById(credentials, id));
    if (index < 0)
    {
        return Results.NotFound();
    }
    body["id"] = id;
    credentials[index] = body;
    return Results.Json(new { links = SelfLinks(request) });
});

scanner.MapGet("/sites/{id:int}/shared_credentials", (int id, HttpRequest request) =>
{
    if (!data["sites"]!.AsArray().Any(site => (int)site! == id))
    {
        return Results.NotFound();
    }
    var assigned = credentials.Where(c => c!["sites"]?.AsArray().Any(site => (int)site! == id) == true)
        .Select(c => new { id = (int)c!["id"]!, name = (string?)c["name"], service = (string?)c["account"]?["service"], enabled = true })
        .ToArray();
    // Every matching credential comes back in this one page whatever the count, even past the
    // reported size of 10, whereas a paging API returns at most one page size of resources per
    // request.
    var page = new { number = 0, size = 10, totalPages = 1, totalResources = assigned.Length };
    return Results.Json(new { resources = assigned, page, links = SelfLinks(request) });
});

app.Run();

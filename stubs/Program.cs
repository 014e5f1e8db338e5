// Stand-in for two servers that can't be had here, on http://localhost (port 80): the Access Control
// Service's WRAP v0.9 token endpoint and the ProcessString REST service that checks its tokens.
using System.Collections.Concurrent;
using System.Xml.Linq;

var issued = new ConcurrentDictionary<string, bool>();
var app = WebApplication.Create(args);

app.MapPost("/WRAPv0.9", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var token = $"Issuer={form["wrap_name"]}&Audience={form["wrap_scope"]}&Id={Guid.NewGuid():N}";
    issued[$"WRAP access_token=\"{token}\""] = true;
    return Results.Text($"wrap_access_token={Uri.EscapeDataString(token)}&wrap_access_token_expires_in=3600",
        "application/x-www-form-urlencoded");
});

app.MapPost("/processstring/ReverseString", async (HttpRequest request) =>
{
    if (!issued.ContainsKey(request.Headers.Authorization.ToString()))
        return Results.Unauthorized();
    var original = (await XElement.LoadAsync(request.Body, default, default)).Value;
    return Results.Json(new string(original.Reverse().ToArray()));
});

app.Run("http://localhost");

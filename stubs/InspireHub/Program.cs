// Stand-in for the Inspire hub, which can't be had here. Start: dotnet run --project stubs/InspireHub --
// --urls http://127.0.0.1:5080 --token <BEARER_TOKEN>. It answers 401 to any request without that bearer token,
// keeps the posted entities (one a type and name, the properties merged) and prints each, serves each UAV's
// notification socket at /ws/<UAV_ID>, and sends what is posted to /notifications/<UAV_ID> to that UAV's sockets.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
string token = app.Configuration["token"] ?? "";
var entities = new Dictionary<string, JsonObject>();
var sockets = new ConcurrentDictionary<WebSocket, string>();

app.UseWebSockets();
app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization != "Bearer " + token)
    {
        Console.WriteLine($"401 {context.Request.Method} {context.Request.Path}");
        context.Response.StatusCode = 401;
        return;
    }
    await next();
});

app.MapPost("/entities", async (HttpRequest request) =>
{
    if (await JsonNode.ParseAsync(request.Body) is not JsonObject entity || entity["type"] is null) return Results.BadRequest();
    string key = $"{entity["type"]}/{entity["name"]?["value"]}";
    lock (entities)
    {
        if (!entities.TryGetValue(key, out JsonObject? kept)) entities[key] = kept = new JsonObject();
        foreach (var property in entity) kept[property.Key] = property.Value?.DeepClone();
        Console.WriteLine($"entity {key}: {kept.ToJsonString()}");
    }
    return Results.Created();
});

app.Map("/ws/{uavId}", async (HttpContext context, string uavId) =>
{
    if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    sockets[socket] = uavId;
    Console.WriteLine($"socket opened for {uavId}");
    var buffer = new byte[4096];
    while (socket.State == WebSocketState.Open)
    {
        try
        {
            if ((await socket.ReceiveAsync(buffer, app.Lifetime.ApplicationStopping)).MessageType == WebSocketMessageType.Close)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException) { break; }
    }
    sockets.TryRemove(socket, out _);
    Console.WriteLine($"socket closed for {uavId}");
    return Results.Empty;
});

app.MapPost("/notifications/{uavId}", async (HttpRequest request, string uavId) =>
{
    string notification = await new StreamReader(request.Body).ReadToEndAsync();
    int sent = 0;
    foreach (var (socket, id) in sockets)
    {
        if (id != uavId || socket.State != WebSocketState.Open) continue;
        await socket.SendAsync(Encoding.UTF8.GetBytes(notification), WebSocketMessageType.Text, true, CancellationToken.None);
        sent++;
    }
    Console.WriteLine($"notification for {uavId} to {sent} socket(s): {notification}");
    return Results.Ok(new { sent });
});

app.Run();

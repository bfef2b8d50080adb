// Stand-in for the OpenVidu server, which can't be had here. Start: dotnet run --project stubs/OpenViduServer --
// --urls http://127.0.0.1:4443 --secret <secret>. It serves the REST paths that OpenViduRest calls under Basic auth
// OPENVIDUAPP:<secret> (401 otherwise), and the JSON-RPC socket at /openvidu: ping, joinRoom with the token of a
// connection that it made, publishVideo, answered with an SDP answer made from the offer and followed by an
// iceCandidate event, and onIceCandidate for the joined connection. It prints each call. No media flows.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
string basicAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("OPENVIDUAPP:" + app.Configuration["secret"]));
// session id -> connection id -> token
var sessions = new Dictionary<string, Dictionary<string, string>>();
long now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

app.UseWebSockets();
app.Use(async (context, next) =>
{
    bool allowed = !context.Request.Path.StartsWithSegments("/openvidu/api") || context.Request.Headers.Authorization == basicAuth;
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{(allowed ? "" : " -> 401")}");
    if (!allowed)
    {
        context.Response.StatusCode = 401;
        return;
    }
    await next();
});

// A known session returns only its id and object kind here, whereas the OpenVidu server returns
// the full session with its connections and recording state.
app.MapGet("/openvidu/api/sessions/{id}", (string id) =>
{
    lock (sessions) return sessions.ContainsKey(id) ? Results.Ok(new { id, @object = "session" }) : Results.NotFound();
});

app.MapPost("/openvidu/api/sessions", (JsonObject body) =>
{
    string id = (string?)body["customSessionId"] ?? "ses_" + Guid.NewGuid().ToString("N")[..10];
    lock (sessions)
    {
        if (sessions.ContainsKey(id)) return Results.Conflict();
        sessions[id] = new Dictionary<string, string>();
    }
    Console.WriteLine($"session {id} created");
    return Results.Ok(new { id, @object = "session", createdAt = now() });
});

app.MapDelete("/openvidu/api/sessions/{id}", (string id) =>
{
    lock (sessions) if (!sessions.Remove(id)) return Results.NotFound();
    Console.WriteLine($"session {id} deleted");
    return Results.NoContent();
});

app.MapPost("/openvidu/api/sessions/{id}/connection", (string id, JsonObject body) =>
{
    string connectionId = "con_" + Guid.NewGuid().ToString("N")[..10];
    string token = $"ws://127.0.0.1?sessionId={id}&token=tok_{Guid.NewGuid():N}";
    lock (sessions)
    {
        if (!sessions.TryGetValue(id, out var connections)) return Results.NotFound();
        connections[connectionId] = token;
    }
    Console.WriteLine($"connection {connectionId} made in {id}");
    return Results.Ok(new { id = connectionId, @object = "connection", type = (string?)body["type"], status = "pending", sessionId = id, createdAt = now(), role = (string?)body["role"], token });
});

app.MapDelete("/openvidu/api/sessions/{id}/connection/{connectionId}", (string id, string connectionId) =>
{
    lock (sessions) if (!sessions.TryGetValue(id, out var connections) || !connections.Remove(connectionId)) return Results.NotFound();
    Console.WriteLine($"connection {connectionId} deleted from {id}");
    return Results.NoContent();
});

app.Map("/openvidu", async (HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
    string? sessionId = null, connectionId = null;
    Task send(object message) => socket.SendAsync(Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(message)), WebSocketMessageType.Text, true, CancellationToken.None);
    var buffer = new byte[65536];
    while (socket.State == WebSocketState.Open)
    {
        WebSocketReceiveResult received;
        try { received = await socket.ReceiveAsync(buffer, CancellationToken.None); }
        catch (WebSocketException) { break; }
        if (received.MessageType == WebSocketMessageType.Close) break;
        JsonNode request = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count))!;
        long id = (long?)request["id"] ?? 0;
        string method = (string?)request["method"] ?? "";
        JsonNode? parameters = request["params"];
        object? result = null;
        switch (method)
        {
            case "ping":
                Console.WriteLine("rpc ping");
                result = new { value = "pong" };
                break;
            case "joinRoom":
                string session = (string?)parameters?["session"] ?? "", token = (string?)parameters?["token"] ?? "";
                lock (sessions)
                    connectionId = sessions.TryGetValue(session, out var connections) ? connections.FirstOrDefault(c => c.Value == token).Key : null;
                if (connectionId != null)
                {
                    sessionId = session;
                    result = new { id = connectionId, createdAt = now(), metadata = (string?)parameters?["metadata"], value = Array.Empty<object>(), sessionId };
                }
                Console.WriteLine($"rpc joinRoom session={session} token={token} -> {(connectionId != null ? "joined as " + connectionId : "refused")}");
                break;
            case "publishVideo":
                string offer = (string?)parameters?["sdpOffer"] ?? "";
                Console.WriteLine($"rpc publishVideo session={sessionId} offer of {offer.Length} bytes");
                // The SDP answer is just the offer's text rewritten, and the iceCandidate event
                // that follows carries one fixed loopback candidate. The OpenVidu server instead
                // negotiates through its media server and sends the candidates it gathers.
                if (connectionId != null && offer.StartsWith("v=0")) result = new { sdpAnswer = AnswerTo(offer), id = connectionId + "_SCREEN", createdAt = now(), sessionId };
                break;
            case "onIceCandidate":
                string endpoint = (string?)parameters?["endpointName"] ?? "";
                Console.WriteLine($"rpc onIceCandidate endpoint={endpoint} candidate={(string?)parameters?["candidate"]}");
                if (connectionId != null && endpoint == connectionId) result = new { sessionId };
                break;
            default:
                Console.WriteLine($"rpc {method}");
                break;
        }
        await send(result != null ? new { id, jsonrpc = "2.0", result } : new { id, jsonrpc = "2.0", error = new { code = 401, message = method + " refused" } });
        if (method == "publishVideo" && result != null)
        {
            await send(new { jsonrpc = "2.0", method = "iceCandidate", @params = new { senderConnectionId = connectionId, endpointName = connectionId, sdpMLineIndex = 0, sdpMid = "0", candidate = "candidate:1 1 udp 2113937151 127.0.0.1 40000 typ host" } });
        }
    }
    Console.WriteLine($"socket closed{(connectionId != null ? " for " + connectionId : "")}");
    return Results.Empty;
});

app.Run();

// The answer takes each media section of the offer, with the sending and receiving sides swapped.
static string AnswerTo(string offer)
{
    var lines = offer.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Select(line => line switch
    {
        _ when line.StartsWith("o=") => $"o=- {DateTime.UtcNow.Ticks} 2 IN IP4 127.0.0.1",
        "a=sendonly" => "a=recvonly",
        "a=recvonly" => "a=sendonly",
        "a=setup:actpass" => "a=setup:active",
        _ => line
    });
    return string.Join("\r\n", lines) + "\r\n";
}

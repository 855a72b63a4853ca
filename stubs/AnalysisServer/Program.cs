// Stand-in for the save-analysis upload service that ExplorerApp (ExplorerApp.SaveSharing.cs, SubmitSavedWorld)
// sends shared saves to. It answers exactly those calls on 127.0.0.1 and keeps what it receives in a folder.
// Usage: AnalysisServer PORT FOLDER; the game's endpoint is then http://127.0.0.1:PORT/api/telnemex/saves
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

const string BasePath = "/api/telnemex/saves";
const int ChunkSize = 32768;
if (args.Length < 2 || !int.TryParse(args[0], out int port)) { Console.Error.WriteLine("usage: AnalysisServer PORT FOLDER"); return 2; }
string folder = Path.GetFullPath(args[1]);
Directory.CreateDirectory(folder);
var uploads = new ConcurrentDictionary<string, Upload>();
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
var app = builder.Build();

// A new submission: its JSON is kept and a ticket names the upload, its token and its chunks.
app.MapPost(BasePath, async (HttpRequest request) =>
{
    string text = await new StreamReader(request.Body).ReadToEndAsync();
    long bytes; string sha256;
    try { var submission = JsonNode.Parse(text); bytes = (long)submission["bytes"]; sha256 = (string)submission["sha256"]; }
    catch (Exception) { return Refuse(400, "The submission is not a valid save description."); }
    if (bytes < 0 || string.IsNullOrEmpty(sha256)) return Refuse(400, "The submission lacks the save's size or SHA-256.");
    string id = Guid.NewGuid().ToString("N"), token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    int chunks = (int)((bytes + ChunkSize - 1) / ChunkSize);
    Directory.CreateDirectory(Path.Combine(folder, id));
    File.WriteAllText(Path.Combine(folder, id, "submission.json"), text);
    uploads[id] = new Upload(token, bytes, sha256.ToLowerInvariant(), chunks);
    return Results.Json(new { id, token, chunkSize = ChunkSize, chunks });
});

// One chunk of the compressed save, numbered from 0.
app.MapPut(BasePath + "/{id}/{part:int}", async (string id, int part, HttpRequest request) =>
{
    if (Check(id, request) is IResult refused) return refused;
    if (part < 0 || part >= uploads[id].Chunks) return Refuse(400, "Chunk " + part + " is outside this upload.");
    using (var file = File.Create(Path.Combine(folder, id, part + ".part"))) await request.Body.CopyToAsync(file);
    return Results.NoContent();
});

// Joins the chunks and checks the result against the submission's size and SHA-256.
app.MapPost(BasePath + "/{id}/complete", (string id, HttpRequest request) =>
{
    if (Check(id, request) is IResult refused) return refused;
    var upload = uploads[id];
    var parts = Enumerable.Range(0, upload.Chunks).Select(i => Path.Combine(folder, id, i + ".part")).ToArray();
    var missing = parts.FirstOrDefault(p => !File.Exists(p));
    if (missing != null) return Refuse(409, "Chunk " + Path.GetFileNameWithoutExtension(missing) + " was not received.");
    string joined = Path.Combine(folder, id, "save.analysis.json.gz");
    using (var output = File.Create(joined))
        foreach (var p in parts) using (var input = File.OpenRead(p)) input.CopyTo(output);
    string hash; long size;
    using (var check = File.OpenRead(joined)) { hash = Convert.ToHexString(SHA256.HashData(check)).ToLowerInvariant(); size = check.Length; }
    foreach (var p in parts) File.Delete(p);
    if (size != upload.Bytes || hash != upload.Sha256)
    { File.Delete(joined); uploads.TryRemove(id, out _); return Refuse(422, "The received save does not match its size and SHA-256."); }
    uploads.TryRemove(id, out _);
    return Results.Json(new { saved = true, id });
});

app.Start();
Console.WriteLine("Analysis stand-in listening on http://127.0.0.1:" + port + BasePath + ", keeping uploads in " + folder);
app.WaitForShutdown();
return 0;

// An unknown id or a wrong X-Upload-Token is refused with an error in the receipt's form.
IResult Check(string id, HttpRequest request)
{
    if (!uploads.TryGetValue(id, out var upload)) return Refuse(404, "Unknown upload.");
    if (request.Headers["X-Upload-Token"] != upload.Token) return Refuse(403, "The upload token is not valid.");
    return null;
}

static IResult Refuse(int status, string error) => Results.Json(new { saved = false, id = "", error }, statusCode: status);

record Upload(string Token, long Bytes, string Sha256, int Chunks);

using System.Collections.Concurrent;
using System.Text.Json;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.services;
using PelviVia.app.shared.VM.VMGeneric;
using Xunit;

namespace SelrivoTests;

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFixture>
{
}

/// <summary>
/// The backend as MainWindow joins it: one VMSystem whose file pickers return the paths a test
/// sets, one SystemService for the run, requests written to the request channel and replies read
/// back by RequestId, serialized as the window posts them.
/// </summary>
public class BackendFixture : IDisposable
{
    public readonly VMSystem System;
    public readonly SystemService Service;
    /// <summary>What the open and save dialogs answer; empty means cancelled.</summary>
    public string SelectedFile = string.Empty;
    public string SavedFile = string.Empty;
    private readonly ConcurrentDictionary<Guid, TaskCompletionSource<JsonElement>> pending = new();
    private readonly List<JsonElement> events = new();

    public BackendFixture()
    {
        // Each run starts with a new database and a bridge that has not logged in yet.
        if (Directory.Exists(SystemService.databasePath))
            foreach (var file in Directory.GetFiles(SystemService.databasePath)) File.Delete(file);
        string profilePath = Path.Combine(SystemService.baileysPath, "profile");
        if (Directory.Exists(profilePath)) Directory.Delete(profilePath, true);

        System = new VMSystem
        {
            selectFile = filter => Picked(SelectedFile),
            saveFile = (fileName, filter) => Picked(SavedFile),
        };
        Service = new SystemService(System);
        _ = Task.Run(ReadResponses);
        _ = Task.Run(ReadEvents);
    }

    private static ResponseApiWithData<string> Picked(string path) =>
        new(path) { IsSuccess = path != string.Empty, Message = path == string.Empty ? "No se seleccionó ningún archivo" : "ok" };

    private static JsonElement AsJson(object value) => JsonDocument.Parse(JsonSerializer.Serialize(value)).RootElement;

    private async Task ReadResponses()
    {
        await foreach (DTOApiResponse response in System.channels.channelApiResponse.Reader.ReadAllAsync())
            if (pending.TryRemove(response.RequestId, out var reply)) reply.SetResult(AsJson(response).GetProperty("Data"));
    }

    private async Task ReadEvents()
    {
        await foreach (var response in System.channels.channelBaileysResponse.Reader.ReadAllAsync())
            lock (events) events.Add(AsJson(response));
    }

    /// <summary>Sends "api/method" with a JSON body and returns the reply's Data.</summary>
    public async Task<JsonElement> Call(string api, string method, object body)
    {
        var request = new DTOApiRequest { Api = api.ToLower(), Method = method.ToLower(), Body = JsonSerializer.Serialize(body) };
        var reply = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        pending[request.RequestId] = reply;
        await System.channels.channelApiRequest.Writer.WriteAsync(request);
        return await reply.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>Waits until a WhatsApp event posted to the page matches.</summary>
    public async Task<JsonElement> Event(Func<JsonElement, bool> match)
    {
        for (var waited = 0; waited < 300; waited++)
        {
            lock (events)
                foreach (var item in events)
                    if (match(item)) return item;
            await Task.Delay(100);
        }
        throw new TimeoutException("no such event");
    }

    /// <summary>Asks again until the reply matches, then returns it.</summary>
    public async Task<JsonElement> Until(string api, string method, object body, Func<JsonElement, bool> match)
    {
        JsonElement data = default;
        for (var tries = 0; tries < 150; tries++)
        {
            data = await Call(api, method, body);
            if (match(data)) return data;
            await Task.Delay(200);
        }
        return data;
    }

    public void Dispose() => Service.Close();
}

/*
 * Drives WhatsApp sending end to end. Sends are created through the API, then polled with Finished
 * until their state name reaches Enviado or Fallido. Their histories and the page events are then
 * checked. Lines built by BridgeLine are fed straight into baileysRouter.ProcessLineAsync to
 * simulate connection closes and message confirmations. Some tests open AppDbContext directly to
 * change or read SendHistory rows.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.database;
using PelviVia.app.shared.services;
using Xunit;

namespace SelrivoTests;

[Collection("backend")]
public class WhatsappTests(BackendFixture backend)
{
    private const int Text = 1, Image = 2;

    /// <summary>
    /// Body is serialized twice, so the outer JSON carries it as a string that holds the inner
    /// JSON, not as a nested object.
    /// </summary>
    internal static string BridgeLine(string api, string method, object body) =>
        JsonSerializer.Serialize(new { Api = api, Method = method, Body = JsonSerializer.Serialize(body) });

    /// <summary>
    /// Polls send detail through backend.Until, using the predicate that SendStateName equals the
    /// given state.
    /// </summary>
    private Task<JsonElement> Finished(string sendId, string state) =>
        backend.Until("send", "detail", new { SendId = sendId }, detail => detail.GetProperty("Data").Text("SendStateName") == state);

    [Fact]
    public async Task DirectSendIsDelivered()
    {
        // The phone number is given explicitly because it is checked below, formatted with the 591
        // code as "+591 79990001".
        string contactId = await backend.NewContact("Directo " + TestHelpers.Tag(), "79990001");
        string marker = TestHelpers.Tag();
        var sent = await backend.Call("send", "sendmessage", new { ContactId = contactId, Message = "hola " + marker });
        Assert.True(sent.Ok(), sent.Text("Message"));

        var detail = (await Finished(sent.Text("Data"), "Enviado")).GetProperty("Data");
        Assert.Equal("Enviado", detail.Text("SendStateName"));
        Assert.Equal(1, detail.GetProperty("SentMessages").GetInt32());

        // The marker makes the message text unique, so Single picks this test's history from every
        // listed one.
        var history = (await backend.Call("sendhistory", "list", new { })).Items().Single(h => h.Text("Message") == "hola " + marker);
        Assert.Equal("Enviado", history.Text("SendHistoryStateName"));
        Assert.True(history.GetProperty("IsSent").GetBoolean());
        Assert.NotEqual("", history.Text("WhatsappMessageId"));
        Assert.Equal("+591 79990001", history.Text("ContactPhoneNumbers"));
        // Waits for the Message/Send page event whose Data reports success.
        var posted = await backend.Event(e => e.Text("Api") == "Message" && e.Text("Method") == "Send" && e.GetProperty("Data").Ok());
        Assert.Equal("Mensaje enviado correctamente", posted.GetProperty("Data").Text("Message"));
    }

    [Fact]
    public async Task BatchSendIsDelivered()
    {
        string tag = TestHelpers.Tag();
        var contacts = new[] { new { ContactId = await backend.NewContact("Lote A " + tag) }, new { ContactId = await backend.NewContact("Lote B " + tag) } };
        var messages = new[] { new { MessageTypeId = Text, Message = "uno " + tag }, new { MessageTypeId = Text, Message = "dos " + tag } };
        var created = await backend.Call("send", "create", new { Name = "Lote " + tag, DelayedMessages = 0, Messages = messages, Contacts = contacts });
        Assert.True(created.Ok(), created.Text("Message"));

        var detail = (await Finished(created.Text("Data"), "Enviado")).GetProperty("Data");
        // Two messages times two contacts gives 4, one history per message and contact pair, and
        // all 4 must be sent.
        Assert.Equal(4, detail.GetProperty("TotalMessages").GetInt32() * detail.GetProperty("TotalContacts").GetInt32());
        Assert.Equal(4, detail.GetProperty("SentMessages").GetInt32());

        // DateFrom one hour back includes the new histories. The tag at the end of each message
        // text isolates this test's four.
        var histories = (await backend.Call("sendhistory", "list", new { DateFrom = DateTime.Now.AddHours(-1) })).Items().Where(h => h.Text("Message").EndsWith(tag)).ToArray();
        Assert.Equal(4, histories.Length);
        Assert.All(histories, h => Assert.Equal("Enviado", h.Text("SendHistoryStateName")));
        // Four distinct ids show that each history got its own WhatsApp message id.
        Assert.Equal(4, histories.Select(h => h.Text("WhatsappMessageId")).Distinct().Count());
        // A DateTo one hour back is expected to exclude every history.
        Assert.Empty((await backend.Call("sendhistory", "list", new { DateTo = DateTime.Now.AddHours(-1) })).Items());
    }

    [Fact]
    public async Task ConnectionEventsReachThePage()
    {
        // The connection is expected to report Ready, then a QR code as a PNG data URL, then Open.
        await backend.Event(e => e.Text("Api") == "Connection" && e.Text("Method") == "Ready");
        var qr = await backend.Event(e => e.Text("Method") == "ScanQr");
        Assert.StartsWith("data:image/png;base64,", qr.GetProperty("Data").Text("Data"));
        await backend.Event(e => e.Text("Method") == "Open");

        string profilePath = Path.Combine(SystemService.baileysPath, "profile");
        Assert.True(File.Exists(Path.Combine(profilePath, "creds.json")));
        // A Close with status 515 must keep the saved profile. A Close with 401 must remove the
        // whole profile directory and post a Close event with the logout message.
        await backend.Service.baileysRouter.ProcessLineAsync(BridgeLine("Connection", "Close", new { error = new { output = new { statusCode = 515 } } }));
        Assert.True(Directory.Exists(profilePath));
        await backend.Service.baileysRouter.ProcessLineAsync(BridgeLine("Connection", "Close", new { error = new { output = new { statusCode = 401 } } }));
        Assert.False(Directory.Exists(profilePath));
        var closed = await backend.Event(e => e.Text("Method") == "Close");
        Assert.Equal("Conexión cerrada por cierre de sesión", closed.GetProperty("Data").Text("Message"));
    }

    [Fact]
    public async Task HistoryTriedFiveTimesIsCancelled()
    {
        string contactId = await backend.NewContact("Intentos " + TestHelpers.Tag());
        string sendId = (await backend.Call("send", "sendmessage", new { ContactId = contactId, Message = "hola" })).Text("Data");
        await Finished(sendId, "Enviado");
        Guid historyId;
        using (var db = new AppDbContext())
        {
            var history = await db.SendHistories.SingleAsync(h => h.SendId == Guid.Parse(sendId));
            // Attempt is set to 5 directly in the database before the confirmation is replayed.
            history.Attempt = 5;
            await db.SaveChangesAsync();
            historyId = history.SendHistoryId;
        }

        // Replaying a Send confirmation for that history must mark it CANCELLED and leave Attempt
        // at 5 instead of counting another try.
        await backend.Service.baileysRouter.ProcessLineAsync(BridgeLine("Message", "Send", new { SendHistoryId = historyId, WhatsappMessageId = "X1", WhatsappFromMe = true }));

        using var check = new AppDbContext();
        var cancelled = await check.SendHistories.SingleAsync(h => h.SendHistoryId == historyId);
        Assert.Equal(PelviVia.app.shared.entities.EntitySendHistoryState_Id.CANCELLED, cancelled.SendHistoryStateId);
        Assert.Equal(5, cancelled.Attempt);
    }

    [Fact]
    public async Task MessageWithMissingGalleryEndsInError()
    {
        string tag = TestHelpers.Tag();
        // A random gallery id refers to no stored image, so the send is expected to end as
        // Fallido.
        var created = await backend.Call("send", "create", new { Name = "Imagen " + tag, Messages = new[] { new { MessageTypeId = Image, GalleryId = (Guid?)Guid.NewGuid() } }, Contacts = new[] { new { ContactId = await backend.NewContact("Imagen " + tag) } } });

        var detail = (await Finished(created.Text("Data"), "Fallido")).GetProperty("Data");
        Assert.Equal("Fallido", detail.Text("SendStateName"));
        // No message may count as sent when the image could not be found.
        Assert.Equal(0, detail.GetProperty("SentMessages").GetInt32());
    }

    [Fact]
    public void PrintLogWritesTheLogFile()
    {
        string marker = "marca " + TestHelpers.Tag();
        backend.Service.PrintLog(marker);
        // The marker may land in any *.log file under logsPath.
        bool found = Directory.GetFiles(SystemService.logsPath, "*.log").Any(file =>
        {
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd().Contains(marker);
        });
        Assert.True(found);
    }
}

/*
 * Exercises the send API and its sendmessage and sendcontact sub-APIs through the shared backend
 * fixture. Each test creates its own send under a tagged name, reads it back through list or
 * detail, changes it and deletes it. Every call goes through backend.Call with an api name, a
 * method and an anonymous body. The helpers in TestHelpers unwrap IsSuccess and Data from the JSON
 * reply.
 */
using Xunit;

namespace SelrivoTests;

[Collection("backend")]
public class SendTests(BackendFixture backend)
{
    /// <summary>
    /// Message type id used for plain text messages; WhatsappTests declares the same value.
    /// </summary>
    private const int Text = 1;

    [Fact]
    public async Task SendCreateUpdateDeleteListDetail()
    {
        // The tag makes the name unique, so the Filter in the list call below matches only this
        // send.
        string name = "Envío " + TestHelpers.Tag();
        // Of the two text messages, the empty one is expected to be dropped: the list below must
        // report TotalMessages 1, not 2.
        var created = await backend.Call("send", "create", new { Name = name, DelayedMessages = 3, Messages = new[] { new { MessageTypeId = Text, Message = "" }, new { MessageTypeId = Text, Message = "hola" } } });
        Assert.True(created.Ok(), created.Text("Message"));
        // On create, Data holds the new send's id, read as text.
        string id = created.Text("Data");

        var listed = Assert.Single((await backend.Call("send", "list", new { Filter = name, Take = 10 })).Items());
        Assert.Equal(id, listed.Text("SendId"));
        Assert.Equal(1, listed.GetProperty("TotalMessages").GetInt32());

        // The renamed "… B" name and DelayedMessages 5 are read back through detail to prove
        // update stored them.
        Assert.True((await backend.Call("send", "update", new { SendId = id, Name = name + " B", Description = "nuevo", DelayedMessages = 5 })).Ok());
        var detail = (await backend.Call("send", "detail", new { SendId = id })).GetProperty("Data");
        Assert.Equal(name + " B", detail.Text("Name"));
        Assert.Equal(5, detail.GetProperty("DelayedMessages").GetInt32());
        // Any state name passes; the check is only that a new send carries one.
        Assert.NotEqual("", detail.Text("SendStateName"));

        Assert.True((await backend.Call("send", "delete", new { SendId = id })).Ok());
        // After delete, detail for the same id must answer with IsSuccess false.
        Assert.False((await backend.Call("send", "detail", new { SendId = id })).Ok());
    }

    [Fact]
    public async Task SendMessageCreateUpdateDeleteList()
    {
        // The send is created with no messages, so the two added below are expected to get Order 1
        // and 2.
        string sendId = (await backend.Call("send", "create", new { Name = "Envío " + TestHelpers.Tag() })).Text("Data");

        Assert.True((await backend.Call("sendmessage", "create", new { SendId = sendId, MessageTypeId = Text, Message = " uno " })).Ok());
        Assert.True((await backend.Call("sendmessage", "create", new { SendId = sendId, MessageTypeId = Text, Message = "dos" })).Ok());
        var messages = (await backend.Call("sendmessage", "list", new { SendId = sendId, Take = 10 })).Items();
        // The spaces around " uno " are expected to be trimmed when the message is saved.
        Assert.Equal(new[] { "uno", "dos" }, messages.Select(m => m.Text("Message")));
        Assert.Equal(new[] { 1, 2 }, messages.Select(m => m.GetProperty("Order").GetInt32()));

        string firstId = messages[0].Text("SendMessageId");
        // Only the first message is updated and the second is deleted, so exactly one row, holding
        // "cero", must remain.
        Assert.True((await backend.Call("sendmessage", "update", new { SendMessageId = firstId, MessageTypeId = Text, Message = "cero" })).Ok());
        Assert.True((await backend.Call("sendmessage", "delete", new { SendMessageId = messages[1].Text("SendMessageId") })).Ok());

        var left = Assert.Single((await backend.Call("sendmessage", "list", new { SendId = sendId, Take = 10 })).Items());
        Assert.Equal("cero", left.Text("Message"));
    }

    [Fact]
    public async Task SendContactCreateUpdateDeleteList()
    {
        string tag = TestHelpers.Tag();
        // NewContact puts both contacts in the default group, which is why ContactGroupName must
        // read "Sin grupo" below.
        string first = await backend.NewContact("Primero " + tag);
        string second = await backend.NewContact("Segundo " + tag);
        string sendId = (await backend.Call("send", "create", new { Name = "Envío " + tag })).Text("Data");

        Assert.True((await backend.Call("sendcontact", "create", new { SendId = sendId, ContactId = first })).Ok());
        var listed = Assert.Single((await backend.Call("sendcontact", "list", new { SendId = sendId, Take = 10 })).Items());
        Assert.Equal("Primero " + tag, listed.Text("Name"));
        Assert.Equal("Sin grupo", listed.Text("ContactGroupName"));

        string sendContactId = listed.Text("SendContactId");
        Assert.True((await backend.Call("sendcontact", "update", new { SendContactId = sendContactId, ContactId = second })).Ok());
        // The lowercase filter "segundo" must still find "Segundo …", so the filter is expected to
        // ignore case. A single hit with the second contact's id shows that update re-pointed the
        // same send contact.
        var updated = Assert.Single((await backend.Call("sendcontact", "list", new { SendId = sendId, Filter = "segundo", Take = 10 })).Items());
        Assert.Equal(second, updated.Text("ContactId"));

        Assert.True((await backend.Call("sendcontact", "delete", new { SendContactId = sendContactId })).Ok());
        // After delete, the send has no contacts left, so the list comes back empty.
        Assert.Empty((await backend.Call("sendcontact", "list", new { SendId = sendId, Take = 10 })).Items());
    }
}

/*
 * Checks the validation rules the backend enforces by reading each refusal from the reply's
 * Message text, so these tests fix the exact Spanish wording. The cases cover blank and non-digit
 * fields, duplicate names, empty text messages and the protected default group. They also cover a
 * download path outside the assets, ascending sort, and a read receipt that must not count a
 * message a second time.
 */
using Xunit;

namespace SelrivoTests;

[Collection("backend")]
public class RuleTests(BackendFixture backend)
{
    private const int Text = 1;

    [Fact]
    public async Task EmptyAndNonDigitFieldsAreRefused()
    {
        string groupId = await backend.DefaultGroupId();
        // Each contact case changes one field of a valid body (Ana, 591, 7000, default group), so
        // each reaches its own check; "+591" fails because the code must be digits only.
        var refused = new[]
        {
            (await backend.Call("contact", "create", new { Name = "  ", PhoneCode = "591", PhoneNumber = "7000", ContactGroupId = groupId }), "El nombre no puede estar vacio"),
            (await backend.Call("contact", "create", new { Name = "Ana", PhoneCode = "591", PhoneNumber = "", ContactGroupId = groupId }), "El telefono no puede estar vacio"),
            (await backend.Call("contact", "create", new { Name = "Ana", PhoneCode = "+591", PhoneNumber = "7000", ContactGroupId = groupId }), "El codigo de telefono es invalido"),
            (await backend.Call("contact", "create", new { Name = "Ana", PhoneCode = "591", PhoneNumber = "70-00", ContactGroupId = groupId }), "El telefono es invalido"),
            (await backend.Call("contact", "create", new { Name = "Ana", PhoneCode = "591", PhoneNumber = "7000", ContactGroupId = Guid.NewGuid() }), "El grupo de contacto no existe, por favor crearlo primero"),
            (await backend.Call("contactgroup", "create", new { Name = "" }), "El nombre no puede estar vacío"),
            (await backend.Call("send", "create", new { Name = " " }), "El nombre no puede estar vacío"),
            (await backend.Call("send", "sendmessage", new { ContactId = Guid.NewGuid(), Message = "" }), "El mensaje no puede estar vacío"),
        };
        Assert.All(refused, item => Assert.False(item.Item1.Ok()));
        // Comparing the whole sequence of messages shows each case's exact text, so any change in
        // wording or in which check fires is caught.
        Assert.Equal(refused.Select(item => item.Item2), refused.Select(item => item.Item1.Text("Message")));
    }

    [Fact]
    public async Task DuplicateNamesAreRefused()
    {
        string name = "Duplicado " + TestHelpers.Tag();
        Assert.True((await backend.Call("contactgroup", "create", new { Name = name })).Ok());
        // A leading space does not make a new name, since the name is trimmed before the duplicate
        // check.
        Assert.Equal("Este grupo de contactos ya existe", (await backend.Call("contactgroup", "create", new { Name = " " + name })).Text("Message"));
        Assert.True((await backend.Call("contactgroup", "create", new { Name = name + " 2" })).Ok());
        string secondId = Assert.Single((await backend.Call("contactgroup", "list", new { Filter = name + " 2", Take = 10 })).Items()).Text("ContactGroupId");
        // Renaming a group to a name another group already holds is refused with its own message.
        Assert.Equal("El nombre ya está en uso por otro grupo de contactos", (await backend.Call("contactgroup", "update", new { ContactGroupId = secondId, Name = name })).Text("Message"));

        // A campaign may share a name with a contact group; uniqueness is checked within each kind
        // of row.
        Assert.True((await backend.Call("campaign", "create", new { Name = name })).Ok());
        Assert.Equal("Esta campaña ya existe", (await backend.Call("campaign", "create", new { Name = name })).Text("Message"));
    }

    [Fact]
    public async Task EmptyTextMessageIsRefused()
    {
        string name = "Vacío " + TestHelpers.Tag();
        // One blank text message refuses the whole campaign, and the empty list below shows
        // nothing of it was saved.
        var campaign = await backend.Call("campaign", "create", new { Name = name, Messages = new[] { new { MessageTypeId = Text, Message = "hola" }, new { MessageTypeId = Text, Message = " " } } });
        Assert.Equal("El mensaje de texto no puede estar vacío", campaign.Text("Message"));
        Assert.Empty((await backend.Call("campaign", "list", new { Filter = name, Take = 10 })).Items());

        // send create returns the new SendId as Data.
        string sendId = (await backend.Call("send", "create", new { Name = name })).Text("Data");
        // A text message sent with no Message field is refused as empty, and nothing is listed
        // afterward.
        var message = await backend.Call("sendmessage", "create", new { SendId = sendId, MessageTypeId = Text });
        Assert.Equal("El mensaje de texto no puede estar vacío", message.Text("Message"));
        Assert.Empty((await backend.Call("sendmessage", "list", new { SendId = sendId, Take = 10 })).Items());
    }

    [Fact]
    public async Task DefaultGroupCannotBeChangedOrDeleted()
    {
        string groupId = await backend.DefaultGroupId();
        Assert.Equal("No se puede modificar el grupo de contactos predeterminado", (await backend.Call("contactgroup", "update", new { ContactGroupId = groupId, Name = "Otro nombre" })).Text("Message"));
        Assert.Equal("No se puede eliminar el grupo de contactos predeterminado", (await backend.Call("contactgroup", "delete", new { ContactGroupId = groupId })).Text("Message"));
        // Neither the update nor the delete changed the default group; its id is the same
        // afterward.
        Assert.Equal(groupId, await backend.DefaultGroupId());
    }

    [Fact]
    public async Task DownloadOutsideTheAssetsIsRefused()
    {
        // The save dialog is given a real path, so the check below shows that nothing was written
        // there.
        backend.SavedFile = Path.Combine(Path.GetTempPath(), $"fuera-{TestHelpers.Tag()}.db");
        // A relative path climbing out with ".." toward the database file is refused as not
        // existing.
        var refused = await backend.Call("file", "download", new { Filepath = Path.Combine("..", "Database", "database.db") });
        Assert.Equal("El archivo seleccionado no existe", refused.Text("Message"));
        Assert.False(File.Exists(backend.SavedFile));
    }

    [Fact]
    public async Task ContactGroupListSortOrderOneIsAscending()
    {
        string tag = TestHelpers.Tag();
        // The names are made in the order B, C, A, so an ascending sort differs from insertion
        // order.
        foreach (var letter in new[] { "B", "C", "A" })
            Assert.True((await backend.Call("contactgroup", "create", new { Name = $"{tag} {letter}" })).Ok());
        // SortOrder 1 sorts the names ascending.
        var listed = await backend.Call("contactgroup", "list", new { Filter = tag, SortField = "Name", SortOrder = 1, Take = 10 });
        Assert.Equal(new[] { $"{tag} A", $"{tag} B", $"{tag} C" }, listed.Items().Select(g => g.Text("Name")));
    }

    [Fact]
    public async Task LaterReceiptDoesNotCountTheMessageAgain()
    {
        string contactId = await backend.NewContact("Recibo " + TestHelpers.Tag());
        string marker = "leído " + TestHelpers.Tag();
        // sendmessage sends one text to one contact and returns the SendId as Data.
        string sendId = (await backend.Call("send", "sendmessage", new { ContactId = contactId, Message = marker })).Text("Data");
        // Polls the detail until SentMessages reaches 1, so the history row has its
        // WhatsappMessageId before the receipt line is fed.
        await backend.Until("send", "detail", new { SendId = sendId }, d => d.GetProperty("Data").GetProperty("SentMessages").GetInt32() == 1);
        // The history row is picked out by its tagged marker text.
        var history = (await backend.Call("sendhistory", "list", new { })).Items().Single(h => h.Text("Message") == marker);

        const int Read = 4;
        // Feeds a bridge line straight into ProcessLineAsync, the path the bridge's stdout takes,
        // as an Update for the same WhatsApp message sent from this side.
        await backend.Service.baileysRouter.ProcessLineAsync(WhatsappTests.BridgeLine("Message", "Update", new { WhatsappMessageId = history.Text("WhatsappMessageId"), WhatsappFromMe = true, WhatsappUpdate = Read }));
        var detail = (await backend.Call("send", "detail", new { SendId = sendId })).GetProperty("Data");
        // SentMessages stays 1, so a later receipt for a message already counted does not add to
        // the count.
        Assert.Equal(1, detail.GetProperty("SentMessages").GetInt32());
    }
}

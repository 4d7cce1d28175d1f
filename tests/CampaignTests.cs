/*
 * Drives the campaign, campaign message and gallery APIs through the shared backend fixture and
 * checks the JSON Data each call returns. Names carry TestHelpers.Tag, so filters in the shared
 * database match only the rows this test made. UploadImage writes a QR-code PNG to a temporary
 * file, points the fixture's open dialog at it and uploads it. The campaign message test reuses it
 * for an image message.
 */
using System.Text.Json;
using PelviVia.app.api.home;
using Xunit;

namespace SelrivoTests;

[Collection("backend")]
public class CampaignTests(BackendFixture backend)
{
    /// <summary>
    /// The numeric MessageTypeId values these request bodies send for text and image messages.
    /// </summary>
    private const int Text = 1, Image = 2;

    /// <summary>
    /// Creates the campaign, then lists by its name to read the new id back; Assert.Single fails if
    /// the filter matches more than one row.
    /// </summary>
    private async Task<string> NewCampaign(string name, params object[] messages)
    {
        var created = await backend.Call("campaign", "create", new { Name = name, Description = "promo", Messages = messages });
        Assert.True(created.Ok(), created.Text("Message"));
        return Assert.Single((await backend.Call("campaign", "list", new { Filter = name, Take = 10 })).Items()).Text("CampaignId");
    }

    /// <summary>Uploads a PNG through the file dialog and returns the gallery row.</summary>
    internal static async Task<JsonElement> UploadImage(BackendFixture backend)
    {
        string file = Path.Combine(Path.GetTempPath(), $"image-{TestHelpers.Tag()}.png");
        // GenerateQRCode returns Base64, so decoding it gives the bytes of a small PNG to upload.
        File.WriteAllBytes(file, Convert.FromBase64String(new HomeService().GenerateQRCode("gallery")));
        // The fixture's selectFile answers with this path, so the upload acts as if the user
        // picked it.
        backend.SelectedFile = file;
        // The filter only reaches the file dialog, which the fixture's picker ignores.
        var uploaded = await backend.Call("gallery", "upload", new { Filter = "Imagen (*.png)|*.png" });
        Assert.True(uploaded.Ok(), uploaded.Text("Message"));
        return uploaded.GetProperty("Data");
    }

    [Fact]
    public async Task CampaignCreateWithMessagesUpdateDeleteList()
    {
        string name = "Campaña " + TestHelpers.Tag();
        // " hola " is sent with spaces and later lists as "hola", so message text is trimmed on
        // save.
        string id = await NewCampaign(name, new { MessageTypeId = Text, Message = " hola " }, new { MessageTypeId = Text, Message = "chau" });

        // Sorted by Message ascending, "chau" comes first yet has Order 2: Order follows the order
        // of the create body, not the sort.
        var messages = (await backend.Call("campaignmessage", "list", new { CampaignId = id, Take = 10, SortField = "Message", SortOrder = 1 })).Items();
        Assert.Equal(new[] { "chau", "hola" }, messages.Select(m => m.Text("Message")));
        Assert.Equal(new[] { 2, 1 }, messages.Select(m => m.GetProperty("Order").GetInt32()));

        Assert.True((await backend.Call("campaign", "update", new { CampaignId = id, Name = name + " B" })).Ok());
        var campaign = Assert.Single((await backend.Call("campaign", "list", new { Filter = name, Take = 10 })).Items());
        Assert.Equal(name + " B", campaign.Text("Name"));
        // The update body has no Description, and afterward the campaign no longer reads "promo".
        Assert.Equal("", campaign.Text("Description"));

        Assert.True((await backend.Call("campaign", "delete", new { CampaignId = id })).Ok());
        Assert.Empty((await backend.Call("campaign", "list", new { Filter = name, Take = 10 })).Items());
        // Deleting the campaign leaves none of its messages in the all-list.
        Assert.Empty((await backend.Call("campaignmessage", "all", new { CampaignId = id })).Items());
    }

    [Fact]
    public async Task CampaignMessageCreateUpdateDeleteListAll()
    {
        string id = await NewCampaign("Campaña " + TestHelpers.Tag());
        var gallery = await UploadImage(backend);

        Assert.True((await backend.Call("campaignmessage", "create", new { CampaignId = id, MessageTypeId = Text, Message = "primero" })).Ok());
        Assert.True((await backend.Call("campaignmessage", "create", new { CampaignId = id, MessageTypeId = Image, GalleryId = gallery.Text("GalleryId") })).Ok());

        // "PRIMERO" finds "primero", so the message filter ignores case, and the image message,
        // with no text, is not matched.
        var list = await backend.Call("campaignmessage", "list", new { CampaignId = id, Filter = "PRIMERO", Take = 10 });
        string messageId = Assert.Single(list.Items()).Text("CampaignMessageId");
        // The update keeps the message's Order, so the message is still found at Order 1 below.
        Assert.True((await backend.Call("campaignmessage", "update", new { CampaignMessageId = messageId, MessageTypeId = Text, Message = "segundo" })).Ok());

        var all = (await backend.Call("campaignmessage", "all", new { CampaignId = id })).Items();
        Assert.Equal(2, all.Length);
        Assert.Equal("segundo", all.Single(m => m.GetProperty("Order").GetInt32() == 1).Text("Message"));
        var image = all.Single(m => m.GetProperty("Order").GetInt32() == 2).GetProperty("Gallery");
        // The image message's Gallery carries the same data URI that the upload returned.
        Assert.Equal(gallery.Text("FileBase64"), image.Text("FileBase64"));
        Assert.StartsWith("data:image/png;base64,", image.Text("FileBase64"));

        Assert.True((await backend.Call("campaignmessage", "delete", new { CampaignMessageId = messageId })).Ok());
        // After the text message is deleted, only the image message is left.
        Assert.Single((await backend.Call("campaignmessage", "all", new { CampaignId = id })).Items());

        // With its gallery file gone, the image message still comes back, without its gallery.
        File.Delete(gallery.Text("FilePath"));
        var left = Assert.Single((await backend.Call("campaignmessage", "all", new { CampaignId = id })).Items());
        Assert.Equal(JsonValueKind.Null, left.GetProperty("Gallery").ValueKind);
    }

    [Fact]
    public async Task GalleryUploadListDetail()
    {
        var uploaded = await UploadImage(backend);
        byte[] picked = File.ReadAllBytes(backend.SelectedFile);
        // FileBase64 is the picked file's exact bytes as a PNG data URI, and FileSize equals its
        // byte count.
        Assert.Equal("data:image/png;base64," + Convert.ToBase64String(picked), uploaded.Text("FileBase64"));
        Assert.Equal(picked.Length, uploaded.GetProperty("FileSize").GetInt64());

        // Filtering by the uploaded Name must find exactly this row, with the same data URI.
        var listed = Assert.Single((await backend.Call("gallery", "list", new { Filter = uploaded.Text("Name"), Take = 10 })).Items());
        Assert.Equal(uploaded.Text("GalleryId"), listed.Text("GalleryId"));
        Assert.Equal(uploaded.Text("FileBase64"), listed.Text("FileBase64"));

        var detail = await backend.Call("gallery", "detail", new { GalleryId = uploaded.Text("GalleryId") });
        Assert.True(detail.Ok());
        Assert.Equal(uploaded.Text("FilePath"), detail.GetProperty("Data").Text("FilePath"));
        // The stored FilePath holds the same bytes as the file that was picked.
        Assert.Equal(picked, File.ReadAllBytes(detail.GetProperty("Data").Text("FilePath")));
    }
}

/*
 * Covers backend pieces outside the send flow: picking and downloading files through paths preset
 * on the fixture, clearing the database, the answers for unknown APIs and methods, version
 * comparison and QR code generation. The clear-data test copies the SQLite files away first and
 * copies them back afterwards. This lets the other tests in the "backend" collection keep using
 * the same database.
 */
using PelviVia.app.api.home;
using PelviVia.app.shared.database;
using PelviVia.app.shared.services;
using Microsoft.Data.Sqlite;
using MiniExcelLibs;
using Selrivo_Shared;
using Xunit;

namespace SelrivoTests;

[Collection("backend")]
public class SystemTests(BackendFixture backend)
{
    [Fact]
    public async Task FileSelectAndDownload()
    {
        string tag = TestHelpers.Tag();
        string picked = Path.Combine(Path.GetTempPath(), $"pick-{tag}.xlsx");
        // "contactos" is 9 ASCII bytes, which is the FileSize checked below.
        File.WriteAllText(picked, "contactos");
        backend.SelectedFile = picked;
        var selected = await backend.Call("file", "select", new { Filter = "Archivo excel (*.xlsx)|*.xlsx" });
        Assert.True(selected.Ok());
        // The select call is expected to report only the file name, not the full temp path.
        Assert.Equal($"pick-{tag}.xlsx", selected.GetProperty("Data").Text("FileName"));
        Assert.Equal(9, selected.GetProperty("Data").GetProperty("FileSize").GetInt64());

        // The template the build copied to Attachments/Assets: one header row, no contacts.
        backend.SavedFile = Path.Combine(Path.GetTempPath(), $"saved-{tag}.xlsx");
        Assert.True((await backend.Call("file", "download", new { Filepath = "plantilla_contactos.xlsx" })).Ok());
        // Without a header-row flag, MiniExcel.Query keys each row by column letter. The single
        // row's Values are therefore the template's header cells in order.
        var header = Assert.Single(MiniExcel.Query(backend.SavedFile)) as IDictionary<string, object>;
        Assert.Equal(new[] { "Name", "PhoneNumber1", "PhoneCode1", "PhoneNumber2", "PhoneCode2", "PhoneNumber3", "PhoneCode3", "Dni", "ContactGroup" }, header!.Values);
    }

    [Fact]
    public async Task ConfigurationClearDataDeletesTheDatabase()
    {
        // The database is set aside and put back, so the other tests keep theirs.
        string backup = Directory.CreateTempSubdirectory().FullName;
        // ClearAllPools closes pooled SQLite connections, so no open connection holds the database
        // files while they are copied.
        SqliteConnection.ClearAllPools();
        foreach (var file in Directory.GetFiles(SystemService.databasePath))
            File.Copy(file, Path.Combine(backup, Path.GetFileName(file)));
        try
        {
            Assert.True((await backend.Call("contactgroup", "list", new { Take = 10 })).Ok());
            var cleared = await backend.Call("configuration", "cleardata", new { });
            Assert.True(cleared.Ok(), cleared.Text("Message"));
            Assert.False(File.Exists(AppDbContext.databaseFile));
            // No connection kept the old database: the next request finds no tables at all.
            Assert.False((await backend.Call("contactgroup", "list", new { Take = 10 })).Ok());
        }
        finally
        {
            // Pools are cleared again before the copy back, which overwrites whatever cleardata or
            // the last request left in the folder.
            SqliteConnection.ClearAllPools();
            foreach (var file in Directory.GetFiles(backup))
                File.Copy(file, Path.Combine(SystemService.databasePath, Path.GetFileName(file)), true);
        }
    }

    [Fact]
    public async Task UnknownApiAndMethodAreAnswered()
    {
        // The answers differ in shape. An unknown api comes back as a bare JSON string, an unknown
        // method on contactgroup as an object with a lowercase "message", and one on send again as
        // a bare string.
        Assert.Equal("API not found", (await backend.Call("nothing", "list", new { })).ToString());
        Assert.Equal("Method not allowed", (await backend.Call("contactgroup", "nothing", new { })).Text("message"));
        Assert.Equal("Method not allowed", (await backend.Call("send", "nothing", new { })).ToString());
    }

    [Fact]
    public void UpdateCheckComparesVersions()
    {
        // Versions are compared part by part as numbers. The third parts give 10 > 2, so this
        // returns true even though "0.0.10" sorts before "0.0.2" as text. Equal versions, or an
        // older second argument, give false.
        Assert.True(ApplicationService.IsNewerVersion("0.0.2", "0.0.10"));
        Assert.False(ApplicationService.IsNewerVersion("0.0.2", "0.0.2"));
        Assert.False(ApplicationService.IsNewerVersion("1.2.0", "1.1.9"));
    }

    [Fact]
    public void GenerateQRCodeGivesBase64Png()
    {
        byte[] png = Convert.FromBase64String(new HomeService().GenerateQRCode("https://app.local"));
        // Every PNG file starts with the byte 0x89 followed by "PNG", so this checks that the
        // decoded base64 is a PNG image.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
    }
}

/*
 * Extension helpers that unwrap the backend's JSON replies, where IsSuccess carries the outcome
 * and Data the payload. They also create a contact in the default group for tests that need one.
 */
using System.Text.Json;

namespace SelrivoTests;

public static class TestHelpers
{
    /// <summary>
    /// The first eight hex digits of a new GUID (format "N" drops the hyphens), appended to names
    /// so filtered lists match only the current test's rows.
    /// </summary>
    public static string Tag() => Guid.NewGuid().ToString("N")[..8];

    public static bool Ok(this JsonElement data) => data.GetProperty("IsSuccess").GetBoolean();

    /// <summary>
    /// ToString on a JsonElement gives a string's value without quotes and any other kind as its
    /// raw JSON text.
    /// </summary>
    public static string Text(this JsonElement data, string name) => data.GetProperty(name).ToString();

    public static JsonElement[] Items(this JsonElement data) => data.GetProperty("Data").EnumerateArray().ToArray();

    public static async Task<string> DefaultGroupId(this BackendFixture backend)
    {
        var list = await backend.Call("contactgroup", "list", new { Filter = "Sin grupo", Take = 10 });
        // Single throws unless exactly one listed group has IsDefault true.
        return list.Items().Single(g => g.GetProperty("IsDefault").GetBoolean()).Text("ContactGroupId");
    }

    /// <summary>Creates a contact in the default group and returns its id.</summary>
    public static async Task<string> NewContact(this BackendFixture backend, string name, string phoneNumber = "70000000")
    {
        var created = await backend.Call("contact", "create", new { Name = name, PhoneCode = "591", PhoneNumber = phoneNumber, ContactGroupId = await backend.DefaultGroupId() });
        if (!created.Ok()) throw new InvalidOperationException(created.Text("Message"));
        var list = await backend.Call("contact", "list", new { Filter = name, Take = 10 });
        // Single requires the name to be unique, which the callers' tags provide.
        return list.Items().Single().Text("ContactId");
    }
}

/*
 * Exercises the contact group and contact APIs, the Excel import and the combo lookups through the
 * shared backend fixture. Each name carries a TestHelpers.Tag, so filters match only rows made by
 * the running test. A new group's id is found by listing the group by name, since only Ok is read
 * from a create reply.
 */
using MiniExcelLibs;
using Xunit;

namespace SelrivoTests;

[Collection("backend")]
public class ContactTests(BackendFixture backend)
{
    [Fact]
    public async Task ContactGroupCreateUpdateDeleteList()
    {
        string name = "Grupo " + TestHelpers.Tag();
        // The name is sent padded with spaces, and the list returns it trimmed.
        Assert.True((await backend.Call("contactgroup", "create", new { Name = " " + name + " ", Description = "clientes" })).Ok());

        // Filtering by the upper-case name still finds the group, so the filter ignores case;
        // TotalRecords counts the matches.
        var list = await backend.Call("contactgroup", "list", new { Filter = name.ToUpper(), Take = 10 });
        var group = Assert.Single(list.Items());
        Assert.Equal(name, group.Text("Name"));
        Assert.Equal(1, list.GetProperty("TotalRecords").GetInt32());
        string id = group.Text("ContactGroupId");

        // IsEnabled false is sent, and the list reads it back as false after the update.
        Assert.True((await backend.Call("contactgroup", "update", new { ContactGroupId = id, Name = name + " B", IsEnabled = false })).Ok());
        var updated = Assert.Single((await backend.Call("contactgroup", "list", new { Filter = name, Take = 10 })).Items());
        Assert.Equal(name + " B", updated.Text("Name"));
        Assert.False(updated.GetProperty("IsEnabled").GetBoolean());

        Assert.True((await backend.Call("contactgroup", "delete", new { ContactGroupId = id })).Ok());
        Assert.Empty((await backend.Call("contactgroup", "list", new { Filter = name, Take = 10 })).Items());
    }

    [Fact]
    public async Task ContactCreateUpdateDeleteListAndListByGroup()
    {
        string name = "Ana " + TestHelpers.Tag();
        string id = await backend.NewContact(name, "71234567");
        var contact = Assert.Single((await backend.Call("contact", "list", new { Filter = name, Take = 10 })).Items());
        // The stored number reads as code and number joined by a space, with a plus before the
        // code.
        Assert.Equal("+591 71234567", contact.Text("PhoneNumbers"));
        Assert.Equal("Sin grupo", contact.Text("ContactGroupName"));

        string groupName = "Grupo " + TestHelpers.Tag();
        await backend.Call("contactgroup", "create", new { Name = groupName });
        string groupId = Assert.Single((await backend.Call("contactgroup", "list", new { Filter = groupName, Take = 10 })).Items()).Text("ContactGroupId");
        // PhoneCode "54" is sent without a plus and is stored as "+54 1155"; the contact is moved
        // to the new group and blacklisted.
        var updated = await backend.Call("contact", "update", new { ContactId = id, Name = name, PhoneCode = "54", PhoneNumber = "1155", ContactGroupId = groupId, IsEnabled = true, IsBlacklist = true });
        Assert.True(updated.Ok());

        // listbycontactgroup now returns the contact under the group it was moved to.
        var byGroup = Assert.Single((await backend.Call("contact", "listbycontactgroup", new { ContactGroupId = groupId })).Items());
        Assert.Equal("+54 1155", byGroup.Text("PhoneNumbers"));
        Assert.True(byGroup.GetProperty("IsBlacklist").GetBoolean());

        Assert.True((await backend.Call("contact", "delete", new { ContactId = id })).Ok());
        Assert.Empty((await backend.Call("contact", "list", new { Filter = name, Take = 10 })).Items());
    }

    [Fact]
    public async Task ContactImportFromExcel()
    {
        string tag = TestHelpers.Tag();
        string file = Path.Combine(Path.GetTempPath(), $"contacts-{tag}.xlsx");
        // Each row has up to three number and code pairs. Per the asserts below, an empty number
        // is skipped and an empty code becomes +591. A code written "+54" is kept with a single
        // plus, unlike contact create, which refuses a code with a plus. A group name not seen
        // before ends up as the contact's group, and an empty one shows as "Sin grupo".
        MiniExcel.SaveAs(file, new[]
        {
            new { Name = "Luis " + tag, PhoneNumber1 = "70000001", PhoneCode1 = "+54", PhoneNumber2 = "70000002", PhoneCode2 = "", PhoneNumber3 = "", PhoneCode3 = "", Dni = "123", ContactGroup = "Importados " + tag },
            new { Name = "Eva " + tag, PhoneNumber1 = "70000003", PhoneCode1 = "", PhoneNumber2 = "", PhoneCode2 = "", PhoneNumber3 = "", PhoneCode3 = "", Dni = "", ContactGroup = "" },
        });

        Assert.True((await backend.Call("contact", "import", new { FilePath = file })).Ok());

        // Sorted by Name ascending, Eva's row comes before Luis's.
        var contacts = (await backend.Call("contact", "list", new { Filter = tag, Take = 10, SortField = "Name", SortOrder = 1 })).Items();
        Assert.Equal(2, contacts.Length);
        Assert.Equal("+591 70000003", contacts[0].Text("PhoneNumbers"));
        Assert.Equal("Sin grupo", contacts[0].Text("ContactGroupName"));
        Assert.Equal("+54 70000001,+591 70000002", contacts[1].Text("PhoneNumbers"));
        Assert.Equal("Importados " + tag, contacts[1].Text("ContactGroupName"));
    }

    [Fact]
    public async Task ComboContactsAndContactGroupsWithFilter()
    {
        string tag = TestHelpers.Tag();
        await backend.NewContact("Combo " + tag);
        await backend.Call("contactgroup", "create", new { Name = "Otro " + tag, Description = "Combo " + tag });

        // " COMBO tag" finds "Combo tag", so the contact filter is trimmed and ignores case.
        var contacts = (await backend.Call("combo", "contacts", new { Filter = " COMBO " + tag })).Items();
        Assert.Equal("Combo " + tag, Assert.Single(contacts).Text("Name"));

        // Only the description "Combo tag" can match this filter, as the group is named "Otro
        // tag", so the group combo also searches descriptions.
        var groups = await backend.Call("combo", "contactgroups", new { Filter = "combo " + tag.ToUpper() });
        Assert.True(groups.Ok(), groups.Text("Message"));
        Assert.Equal("Otro " + tag, Assert.Single(groups.Items()).Text("Name"));
    }
}

/*
 * Optional text filters for the contact and contact-group selections.
 */
namespace PelviVia.app.api.combo;

public static class VMCombo
{
    public class VMContacts
    {
        public string? Filter { get; set; }
    }

    public class VMContactGroups
    {
        public string? Filter { get; set; }
    }
}

/*
 * Input shapes for contact operations: create, update, delete, a paged and sorted list, an import
 * from a file path, and a list of the contacts in one group.
 */
namespace PelviVia.app.api.contact;

public static class VMContact
{
    public class VMCreate
    {
        public string? Name { get; set; }
        /// <summary>
        /// Phone input arrives as separate PhoneCode and PhoneNumber strings, whereas the contact
        /// output rows expose a single PhoneNumbers string.
        /// </summary>
        public string PhoneCode { get; set; }
        public string PhoneNumber { get; set; }
        public string? Dni { get; set; }
        public string? Description { get; set; }
        public Guid ContactGroupId { get; set; }

    }

    /// <summary>
    /// Inherits every create field, so an update carries the whole contact plus its id and flags.
    /// </summary>
    public class VMUpdate : VMCreate
    {
        public Guid ContactId { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsBlacklist { get; set; }
    }

    public class VMDelete
    {
        public Guid ContactId { get; set; }
    }

    public class VMList
    {
        public string? Filter { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public string? SortField { get; set; }
        public int SortOrder { get; set; }
    }

    public class VMImport
    {
        public string FilePath { get; set; }
    }

    public class VMListByContactGroup
    {
        public Guid ContactGroupId { get; set; }
    }
}

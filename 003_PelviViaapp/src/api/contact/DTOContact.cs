/*
 * Output rows for contacts: DTOList includes the owning group's id and name, while
 * DTOListByContactGroup omits them. Both hold phone numbers as a single string, enabled and
 * blacklist flags, and creation and update times.
 */
using System;

namespace PelviVia.app.api.contact;

public  static class DTOContact
{
    public class DTOList
    {
        public Guid ContactId { get; set; }
        public  string? Name { get; set; }
        public string PhoneNumbers { get; set; }
        public string? Dni { get; set; }
        public string? Description { get; set; }
        public  bool IsEnabled { get; set; }
        public bool IsBlacklist { get; set; }
        public Guid ContactGroupId { get; set; }
        public string ContactGroupName { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Same fields as DTOList minus ContactGroupId and ContactGroupName, with no inheritance
    /// between the two.
    /// </summary>
    public class DTOListByContactGroup
    {
        public Guid ContactId { get; set; }
        public string? Name { get; set; }
        public string PhoneNumbers { get; set; }
        public string? Dni { get; set; }
        public string? Description { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsBlacklist { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}

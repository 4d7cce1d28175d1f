/*
 * Output row for a contact attached to a send: SendContactId identifies the link, and the
 * remaining fields repeat the contact's own details and its group's id and name.
 */
using System;

namespace PelviVia.app.api.sendContact;

public  static class DTOSendContact
{
    public class DTOList
    {
        public Guid SendContactId { get; set; }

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
}

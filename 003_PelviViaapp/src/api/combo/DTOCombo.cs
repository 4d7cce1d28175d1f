/*
 * Id-and-name pairs for contacts and contact groups; contacts also carry their PhoneNumbers as one
 * string.
 */
using System;

namespace PelviVia.app.api.combo;

public  static class DTOCombo
{
    public class DTOContacts
    {
        public Guid ContactId { get; set; }
        public string Name { get; set; }
        public string PhoneNumbers { get; set; }
    }

    public class DTOContactGroups
    {
        public Guid ContactGroupId { get; set; }
        public string Name { get; set; }
    }
}

/*
 * Input shapes for a send's contacts. VMCreate links a ContactId to a SendId, VMUpdate pairs an
 * existing SendContactId with a ContactId, and VMDelete names one link by SendContactId. VMList
 * filters, pages and sorts within a send.
 */
using System;

namespace PelviVia.app.api.sendContact;

public static class VMSendContact
{
    public class VMCreate
    {
        public Guid SendId { get; set; }
        public Guid ContactId { get; set; }
    }
    public class VMUpdate
    {
        public Guid SendContactId { get; set; }
        public Guid ContactId { get; set; }
    }
    public class VMDelete
    {
        public Guid SendContactId { get; set; }
    }
    public class VMList
    {
        public Guid SendId { get; set; }
        public string Filter { get; set; } = string.Empty;
        public int Skip { get; set; }
        public int Take { get; set; }
        public string? SortField { get; set; }
        public int SortOrder { get; set; }
    }
}

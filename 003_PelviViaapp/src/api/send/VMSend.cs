/*
 * Input shapes for sends. VMCreate carries a whole send at once: name, description, the
 * DelayedMessages number, the messages and the target contacts by ContactId. VMUpdate changes only
 * name, description and DelayedMessages, VMDelete and VMDetail take a SendId, and VMList carries
 * filter, paging and sort. VMSendMessage pairs one ContactId with one message text.
 */
using static PelviVia.app.api.send.DTOSend;
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.send;

public static class VMSend
{
    public class VMCreate
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int DelayedMessages { get; set; }
        /// <summary>
        /// Both lists start empty, so a request that assigns neither yields empty lists instead of
        /// null.
        /// </summary>
        public List<VMMessage> Messages { get; set; } = new List<VMMessage>();
        public List<VMContact> Contacts { get; set; } = new List<VMContact>();

        public class VMContact
        {
            public Guid ContactId { get; set; }
        }

        public class VMMessage
        {
            public EntityMessageType_Id MessageTypeId { get; set; }
            public string? Message { get; set; }
            public Guid? GalleryId { get; set; }
        }
    }
    public class VMUpdate
    {
        public Guid SendId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int DelayedMessages { get; set; }
    }
    public class VMDelete
    {
        public Guid SendId { get; set; }
    }
    public class VMList
    {
        public string Filter { get; set; } = string.Empty;
        public int Skip { get; set; }
        public int Take { get; set; }
        public string? SortField { get; set; }
        public int SortOrder { get; set; }
    }

    public class VMSendMessage
    {        
        public Guid ContactId { get; set; }  
        public string Message { get; set; }  
    }
    public class VMDetail
    {
        public Guid SendId { get; set; }

    }
}

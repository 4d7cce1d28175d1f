/*
 * Input shapes for a send's messages. VMCreate attaches one to a SendId, and VMUpdate and VMDelete
 * address one by SendMessageId. VMList filters, pages and sorts within a send.
 */
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.sendMessage;

public static class VMSendMessage
{
    public class VMCreate
    {
        public Guid SendId { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public string? Message { get; set; }        
        public Guid? GalleryId { get; set; }
    }
    public class VMUpdate
    {
        public Guid SendMessageId { get; set; }
        /// <summary>
        /// Unlike the create shape, Message here is non-nullable and defaults to empty.
        /// </summary>
        public string Message { get; set; } = string.Empty;
        public EntityMessageType_Id MessageTypeId { get; set; }        
        public Guid? GalleryId { get; set; }
    }
    public class VMDelete
    {
        public Guid SendMessageId { get; set; }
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

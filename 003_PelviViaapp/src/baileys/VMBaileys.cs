using PelviVia.app.shared.entities;

namespace PelviVia.app.baileys.VMBaileys
{
    /// <summary>
    /// One message handed to the bridge, written to its stdin as one JSON line.
    /// </summary>
    public class VMSendMessage
    {
        public Guid SendHistoryId { get; set; }
        /// <summary>
        /// The contact's comma-separated numbers.
        /// </summary>
        public string PhoneNumbers { get; set; } = string.Empty;
        public string? Message { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public int DelayedMessages { get; set; }
        public string? FilePath { get; set; }
    }
}

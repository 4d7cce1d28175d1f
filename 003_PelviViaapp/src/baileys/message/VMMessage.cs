/*
 * Message shapes for the Baileys side. VMSend ties a SendHistoryId to a phone number, text and
 * WhatsApp message id, and VMUpdate carries an update code for a WhatsApp message id.
 */
namespace PelviVia.app.baileys.message;

public static class VMMessage
{
    public class VMSend
    {
        public Guid SendHistoryId { get; set; }
        public bool WhatsappFromMe { get; set; }
        public string PhoneNumber { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string WhatsappMessageId { get; set; } = string.Empty;        
    }

    public class VMUpdate
    {
        public bool WhatsappFromMe { get; set; }
        public int WhatsappUpdate { get; set; }
        public string WhatsappMessageId { get; set; } = string.Empty;        
    }
}

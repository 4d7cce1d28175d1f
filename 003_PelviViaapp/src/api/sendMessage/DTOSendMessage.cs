/*
 * Output row for one message of a send, with its Order position, type and optional text or gallery
 * id.
 */
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.sendMessage;

public static class DTOSendMessage
{
    public class DTOList
    {
        public Guid SendMessageId { get; set; }
        public int Order { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public string? Message { get; set; }
        public Guid? GalleryId { get; set; }
    }
}

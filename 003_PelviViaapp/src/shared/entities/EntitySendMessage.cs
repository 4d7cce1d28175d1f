/*
 * One message of a send, shaped like EntityCampaignMessage: order, optional text, message type and
 * optional gallery item.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntitySendMessage
{
    [Key]
    public Guid SendMessageId { get; set; } = Guid.NewGuid();
    public Guid SendId { get; set; }
    public int Order { get; set; }
    public string? Message { get; set; }
    public EntityMessageType_Id MessageTypeId { get; set; }
    public Guid? GalleryId { get; set; }
}

/*
 * One message of a campaign at its Order: text, or a gallery item through GalleryId, with its
 * message type.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntityCampaignMessage : EntityDates
{
    [Key]
    public Guid CampaignMessageId { get; set; } = Guid.NewGuid();
    public Guid CampaignId { get; set; }
    public int Order { get; set; }
    public string? Message { get; set; }
    public EntityMessageType_Id MessageTypeId { get; set; }
    public Guid? GalleryId { get; set; }
}

/*
 * A named campaign; its messages are EntityCampaignMessage rows that hold its CampaignId.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntityCampaign : EntityDates
{
    [Key]
    public Guid CampaignId { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}

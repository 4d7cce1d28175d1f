/*
 * A group of contacts with enabled, blacklist and default flags beside its name, description and
 * inherited dates.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntityContactGroup : EntityDates
{
    [Key]
    public Guid ContactGroupId { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsBlacklist { get; set; }
    public bool IsDefault { get; set; }
}

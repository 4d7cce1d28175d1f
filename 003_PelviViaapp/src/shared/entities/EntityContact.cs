/*
 * A contact holds a name, its comma-separated numbers, an optional Dni and description, enabled
 * and blacklist flags, and its group by ContactGroupId with an optional navigation.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntityContact : EntityDates
{
    [Key]
    public Guid ContactId { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Comma-separated numbers, each "+code number".
    /// </summary>
    public string PhoneNumbers { get; set; } = string.Empty;
    public string? Dni { get; set; }
    public string? Description { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsBlacklist { get; set; }
    public Guid ContactGroupId { get; set; }
    public EntityContactGroup? ContactGroup { get; set; }
}

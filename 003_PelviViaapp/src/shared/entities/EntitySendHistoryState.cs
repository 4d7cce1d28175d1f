/*
 * A lookup row for each history state, keyed by the enum value rather than a generated key, with a
 * display name and color.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PelviVia.app.shared.entities;

public class EntitySendHistoryState
{
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public EntitySendHistoryState_Id SendHistoryStateId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Color { get; set; } = string.Empty;
}

/*
 * A lookup row for each message type, keyed by the enum value itself, which the database never
 * generates.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PelviVia.app.shared.entities;

public class EntityMessageType
{
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public EntityMessageType_Id MessageTypeId { get; set; }
    public string Name { get; set; } = string.Empty;
}

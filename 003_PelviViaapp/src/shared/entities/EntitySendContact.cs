/*
 * Links one contact to one send; history rows point back at this link by SendContactId.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntitySendContact
{
    [Key]
    public Guid SendContactId { get; set; } = Guid.NewGuid();
    public Guid SendId { get; set; }
    public Guid ContactId { get; set; }
    public EntityContact? Contact { get; set; }
}

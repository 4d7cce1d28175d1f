/*
 * Records one message of a send to one send contact, with its state, the WhatsApp message id,
 * attempt count, sent flag and optional send time.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

/// <summary>
/// One message of a send to one of its contacts.
/// </summary>
public class EntitySendHistory : EntityDates
{
    [Key]
    public Guid SendHistoryId { get; set; } = Guid.NewGuid();
    public Guid SendId { get; set; }
    public Guid SendContactId { get; set; }
    public Guid SendMessageId { get; set; }
    public EntitySendMessage? SendMessage { get; set; }
    public EntitySendHistoryState_Id SendHistoryStateId { get; set; }
    public string? WhatsappMessageId { get; set; }
    public int Attempt { get; set; }
    public bool IsSent { get; set; }
    public DateTime? SentAt { get; set; }
    /// <summary>
    /// A plain nullable column; unlike EntityDates, nothing here keeps it in step with SentAt.
    /// </summary>
    public long? SentAtTicks { get; set; }
}

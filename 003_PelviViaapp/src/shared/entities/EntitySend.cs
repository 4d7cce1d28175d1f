/*
 * A send job holds a name, counters for messages, contacts and tries, the delay after each
 * message, a scheduled time and its state by id.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntitySend : EntityDates
{
    [Key]
    public Guid SendId { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int TotalMessages { get; set; }
    public int SentMessages { get; set; }
    public int FailedMessages { get; set; }
    /// <summary>
    /// Seconds to wait after each message.
    /// </summary>
    public int DelayedMessages { get; set; }
    public int TotalContacts { get; set; }
    public int Tried { get; set; }
    public DateTime ScheduledSentAt { get; set; }
    /// <summary>
    /// Unlike the ticks in EntityDates, nothing here sets this column from ScheduledSentAt; each
    /// must be set on its own.
    /// </summary>
    public long ScheduledSentAtTicks { get; set; }
    public EntitySendState_Id SendStateId { get; set; }
    public EntitySendState? SendState { get; set; }
}

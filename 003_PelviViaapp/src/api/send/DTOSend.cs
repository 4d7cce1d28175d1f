/*
 * Output rows for sends. DTOList holds the name, per-send message and contact counters, the
 * schedule, the state with its display name and color, and timestamps. DTODetail adds the linked
 * campaign, message and contact list ids and names.
 */
using System;
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.send;

public  static class DTOSend
{
    public class DTOList
    {
        public Guid SendId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public int TotalMessages { get; set; }
        public int SentMessages { get; set; }
        public int FailedMessages { get; set; }
        public int DelayedMessages { get; set; }
        public int Tried { get; set; }
        public int TotalContacts { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue, the earliest DateTime, when not assigned, since the type
        /// is not nullable.
        /// </summary>
        public DateTime ScheduledSentAt { get; set; } = DateTime.MinValue;
        public EntitySendState_Id SendStateId { get; set; }
        public string SendStateName { get; set; }
        public string SendStateColor { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class DTODetail:DTOList
    {
        public Guid CampaignId { get; set; }
        public Guid MessageId { get; set; }
        public Guid ContactListId { get; set; }
        /// <summary>
        /// The three names default to empty strings, so they are not null unless assigned so.
        /// </summary>
        public string CampaignName { get; set; } = string.Empty;
        public string MessageName { get; set; } = string.Empty;
        public string ContactListName { get; set; } = string.Empty;        
    }
}

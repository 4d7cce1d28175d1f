/*
 * Output row for one send history entry, flattening the entry's own delivery fields, its contact,
 * its message, and its state with display name and color into one object.
 */
using System;
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.sendHistory;

public static class DTOSendHistory
{
    public class DTOList
    {
        public Guid SendHistoryId { get; set; }
        public string? WhatsappMessageId { get; set; }
        public bool IsSent { get; set; }
        public DateTime? SentAt { get; set; }
        /// <summary>
        /// Ticks counterparts of SentAt and CreatedAt travel beside the DateTime values, and
        /// SentAtTicks is nullable just like SentAt.
        /// </summary>
        public Int64? SentAtTicks { get; set; }
        public DateTime CreatedAt { get; set; }
        public Int64 CreatedAtTicks { get; set; }

        //Contact
        public Guid SendContactId { get; set; }
        public string ContactPhoneNumbers { get; set; }

        //Message
        public Guid SendMessageId { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public string? Message { get; set; }
        public Guid? GalleryId { get; set; }

        //State
        public EntitySendHistoryState_Id SendHistoryStateId { get; set; }
        public string SendHistoryStateName { get; set; }
        public string SendHistoryStateColor { get; set; }
    }
}

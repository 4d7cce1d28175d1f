/*
 * Holds the input shapes for campaign operations. VMCreate carries a name, a description and a
 * list of messages. VMUpdate and VMDelete identify a campaign by CampaignId, and VMList carries a
 * text filter plus Skip, Take and sort settings.
 */
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.campaign;

public static class VMCampaign
{
    public class VMCreate
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Starts as an empty list, so a create with no messages assigned reads as empty rather
        /// than null.
        /// </summary>
        public List<VMMessage> Messages { get; set; } = new List<VMMessage>();

        public class VMMessage
        {
            public EntityMessageType_Id MessageTypeId { get; set; }
            public string? Message { get; set; }
            public Guid? GalleryId { get; set; }
        }
    }
    public class VMUpdate
    {
        public Guid CampaignId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
    }
    public class VMDelete
    {
        public Guid CampaignId { get; set; }
    }
    public class VMList
    {
        public string Filter { get; set; } = string.Empty;
        public int Skip { get; set; }
        public int Take { get; set; }
        public string? SortField { get; set; }
        public int SortOrder { get; set; }
    }
}

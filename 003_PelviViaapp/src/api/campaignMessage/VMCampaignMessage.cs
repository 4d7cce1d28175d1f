/*
 * Input shapes for campaign messages. VMCreate and VMAll point at a parent campaign by CampaignId,
 * and VMUpdate and VMDelete point at one message by CampaignMessageId. VMList adds filter, paging
 * and sort settings scoped to a campaign.
 */
using PelviVia.app.shared.entities;

namespace PelviVia.app.api.campaignMessage;

public static class VMCampaignMessage
{
    public class VMCreate
    {
        public Guid CampaignId { get; set; }
        /// <summary>
        /// Message and GalleryId are both nullable, so the shape itself does not force either one
        /// for a given MessageTypeId.
        /// </summary>
        public EntityMessageType_Id MessageTypeId { get; set; }        
        public string? Message { get; set; }
        public Guid? GalleryId { get; set; }
    }
    public class VMUpdate
    {
        public Guid CampaignMessageId { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public string? Message { get; set; }
        public Guid? GalleryId { get; set; }

    }
    public class VMDelete
    {
        public Guid CampaignMessageId { get; set; }
    }
    public class VMList
    {
        public Guid CampaignId { get; set; }
        public string Filter { get; set; } = string.Empty;
        public int Skip { get; set; }
        public int Take { get; set; }
        public string? SortField { get; set; }
        public int SortOrder { get; set; }
    }
    public class VMAll
    {
        public Guid CampaignId { get; set; }
    }
}

/*
 * Output shapes for campaign messages: DTOList refers to media by GalleryId and carries
 * timestamps, while DTOAll holds a DTOUpload object from DTOGallery in place of the id.
 */
using PelviVia.app.api.gallery;
using PelviVia.app.shared.entities;
using static PelviVia.app.api.gallery.DTOGallery;

namespace PelviVia.app.api.campaignMessage;

public static class DTOCampaignMessage
{
    public class DTOList
    {
        public Guid CampaignMessageId { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public int Order { get; set; }
        public string? Message { get; set; }
        public Guid? GalleryId { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class DTOAll
    {
        public Guid CampaignMessageId { get; set; }
        public EntityMessageType_Id MessageTypeId { get; set; }
        public int Order { get; set; }
        public string? Message { get; set; }
        /// <summary>
        /// Nullable, matching the optional GalleryId in the other message shapes.
        /// </summary>
        public DTOUpload? Gallery { get; set; }

       
    }
}

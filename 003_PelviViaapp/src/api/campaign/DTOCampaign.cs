/*
 * A campaign row as a list reply carries it: id, name, optional description and both dates.
 */
namespace PelviVia.app.api.campaign;

public static class DTOCampaign
{
    public class DTOList
    {
        public Guid CampaignId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}

/*
 * One contact group as a list reply shows it: id, name, optional description, the default, enabled
 * and blacklist flags, and the row's dates.
 */
namespace PelviVia.app.api.contactGroup;

public static class DTOContactGroup
{
    public class DTOList
    {
        public Guid ContactGroupId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsDefault { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsBlacklist { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }
}

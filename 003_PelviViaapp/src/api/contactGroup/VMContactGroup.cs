/*
 * Input shapes for contact groups. VMUpdate extends VMCreate, so an update carries Name and
 * Description together with the group id and its enabled and blacklist flags.
 */
namespace PelviVia.app.api.contactGroup;

public static class VMContactGroup
{
    public class VMCreate
    {
        /// <summary>
        /// Defaults to empty, so an unassigned Name is not null.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
    }

    public class VMUpdate : VMCreate
    {
        public Guid ContactGroupId { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsBlacklist { get; set; }
        
    }

    public class VMDelete
    {
        public Guid ContactGroupId { get; set; }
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

/*
 * A stored media item: name, optional description, path on disk, size and gallery type, plus the
 * inherited dates.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public class EntityGallery : EntityDates
{
    [Key]
    public Guid GalleryId { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string FilePath { get; set; } = string.Empty;
    public long FileSize { get; set; }
    public EntityGallery_Type Type { get; set; }
}

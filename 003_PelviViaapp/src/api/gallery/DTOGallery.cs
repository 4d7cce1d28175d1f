using PelviVia.app.shared.entities;

namespace PelviVia.app.api.gallery;

/// <summary>
/// FileBase64 is the whole file as a data URI, ready to use as an image source.
/// </summary>
public static class DTOGallery
{
    public class DTOUpload
    {
        public Guid GalleryId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
        public long FileSize { get; set; }
        public EntityGallery_Type Type { get; set; }
        public string FileBase64 { get; set; } = string.Empty;
    }

    public class DTOList : DTOUpload
    {
        public string? Description { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class DTODetail : DTOList
    {
    }
}

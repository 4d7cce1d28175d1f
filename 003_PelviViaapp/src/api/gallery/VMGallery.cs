/*
 * Input shapes for gallery operations: a filter with Skip and Take paging, a filter for upload,
 * and a GalleryId for a detail lookup.
 */
using PelviVia.app.api.gallery;

namespace PelviVia.app.api.gallery;

public static class VMGallery
{
    public class VMList
    {
        public string Filter { get; set; }

        public int Skip { get; set; }
        public int Take { get; set; }
    }
    public class VMUpload
    {
        public string Filter { get; set; }
    }

    public class VMDetail
    {
        public Guid GalleryId { get; set; }
    }
}

/*
 * A file chosen on disk, given by its full path, name and size.
 */
namespace PelviVia.app.api.file;

public static class DTOFile
{
    public class DTOSelect
    {
        public string FilePath { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
        public long FileSize { get; set; }
    }
}

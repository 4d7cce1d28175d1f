/*
 * Input shapes holding a filter string for file selection and a file path for download.
 */
namespace PelviVia.app.api.file;

public static class VMFile
{
    public class VMSelect
    {
        public string Filter { get; set; }
    }
    
    public class VMDownload
    {
        public string Filepath { get; set; }
    }
}

/*
 * Reports details of a file obtained through a selection delegate, and copies a file from the
 * assets folder to a target obtained through a save delegate. Both delegates come from VMSystem in
 * the constructor, so what they do is decided by the host. Each method catches exceptions and
 * returns them in Message and Exception instead of throwing.
 */
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.database;
using PelviVia.app.shared.services;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.@file
{
    public class FileService
    {
        private readonly AppDbContext db;
        /// <summary>
        /// Takes the request's Filter and, when IsSuccess is true, returns a path in Data.
        /// </summary>
        private readonly Func<string, ResponseApiWithData<string>> selectFile;
        /// <summary>
        /// Called with a file name and a filter string; on success Data holds the target path the
        /// file is copied to.
        /// </summary>
        private readonly Func<string, string, ResponseApiWithData<string>> saveFile;

        public FileService(VMSystem system, AppDbContext db)
        {
            this.db = db;
            selectFile = system.selectFile;
            saveFile = system.saveFile;
        }

        public async Task<ResponseApiWithData<DTOFile.DTOSelect>> Select(VMFile.VMSelect model)
        {
            ResponseApiWithData<DTOFile.DTOSelect> response = new(new());
            try
            {
                ResponseApiWithData<string> fileResponse = selectFile(model.Filter);
                // A failed selection is relayed with its own message and exception.
                if (!fileResponse.IsSuccess)
                {
                    response.Message = fileResponse.Message;
                    response.Exception = fileResponse.Exception;
                    return response;
                }
                FileInfo fileInfo = new FileInfo(fileResponse.Data);
                if (!fileInfo.Exists)
                {
                    response.Message = "El archivo seleccionado no existe";
                    return response;
                }
                response.Data = new DTOFile.DTOSelect()
                {
                    FilePath = fileResponse.Data,
                    FileName = fileInfo.Name,
                    FileSize = fileInfo.Length,
                };
                response.IsSuccess = true;
                response.Message = "Archivo seleccionado correctamente";
            }
            catch (Exception e)
            {
                response.Message = e.Message;
                response.Exception = e.ToString();
            }
            return response;
        }

        public async Task<ResponseApi> Download(VMFile.VMDownload model)
        {
            ResponseApi response = new();
            try
            {
                // An empty or null assetsPath falls back to ".", which GetFullPath resolves
                // against the current working directory.
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(SystemService.assetsPath) ? "." : SystemService.assetsPath);
                // The trailing separator stops a sibling folder from matching the prefix: with
                // base C:\assets, the path C:\assets2\a.xlsx does not start with C:\assets\.
                string baseWithSeparator = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
                // GetFullPath collapses ".." segments and Combine keeps a rooted Filepath as is,
                // so the check below sees the real target: reports\a.xlsx becomes
                // C:\assets\reports\a.xlsx and passes, while ..\a.xlsx becomes C:\a.xlsx and is
                // rejected.
                string fullPath = Path.GetFullPath(Path.Combine(basePath, model.Filepath));
                // A path outside the base gets the same message as a missing file.
                if (!fullPath.StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase))
                {
                    response.Message = "El archivo seleccionado no existe";
                    return response;
                }
                FileInfo fileInfo = new FileInfo(fullPath);
                if (!fileInfo.Exists)
                {
                    response.Message = "El archivo seleccionado no existe";
                    return response;
                }
                // Only the file name and an .xlsx filter string are passed on; the source path
                // stays inside this method.
                ResponseApiWithData<string> savedPath = saveFile(fileInfo.Name, "Excel file (*.xlsx)|*.xlsx");
                if (!savedPath.IsSuccess)
                {
                    response.Message = savedPath.Message;
                    response.Exception = savedPath.Exception;
                    return response;
                }
                // overwrite: true replaces any file already at the returned target.
                File.Copy(fileInfo.FullName, savedPath.Data, overwrite: true);
                response.IsSuccess = true;
                response.Message = "Archivo descargado correctamente";
            }
            catch (Exception e)
            {
                response.Message = e.Message;
                response.Exception = e.ToString();
            }
            return response;
        }
    }
}

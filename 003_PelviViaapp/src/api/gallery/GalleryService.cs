/*
 * Stores images in a gallery table and folder and returns them as base64 data URIs. List filters
 * and pages rows, then reads each file from disk. Upload gets a source path from the selectFile
 * delegate, copies it into SystemService.galleryPath, saves a new EntityGallery row and echoes the
 * stored image. Detail loads one row by id and encodes its file. All three use the same
 * extension-to-MIME table and report exceptions through Message and Exception instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.database;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.services;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.gallery
{
    public class GalleryService
    {
        private readonly AppDbContext db;
        private readonly Func<string, ResponseApiWithData<string>> selectFile;
        private readonly Func<string, string, ResponseApiWithData<string>> saveFile;

        public GalleryService(VMSystem system, AppDbContext db)
        {
            this.db = db;
            selectFile = system.selectFile;
            saveFile = system.saveFile;
        }

        public async Task<ResponseApiWithListData<DTOGallery.DTOList>> List(VMGallery.VMList model)
        {
            ResponseApiWithListData<DTOGallery.DTOList> response = new();
            try
            {
                // Rows are only read and projected, so no change tracking is needed.
                var queryGalleries = db.Galleries.AsNoTracking();
                // Without a filter every row is eligible.
                if (!model.Filter.CMIsNullOrEmpty())
                {
                    // The ?? keeps filter non-null if CMToLower returns null.
                    string filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;
                    // Both sides are lowercased, making this a case-insensitive substring match on
                    // Name or Description: filter "front" matches a name "Pelvis_Front.png".
                    queryGalleries = queryGalleries.Where(c => c.Name.ToLower().Contains(filter) || c.Description.ToLower().Contains(filter));
                }
                // Newest first by CreatedAtTicks, then paging: Skip 20 and Take 10 return rows 21
                // to 30 of the filtered set.
                var dtos = await queryGalleries.OrderByDescending(c => c.CreatedAtTicks).Skip(model.Skip).Take(model.Take).Select(c => new DTOGallery.DTOList
                {
                    GalleryId = c.GalleryId,
                    Name = c.Name,
                    CreatedAt = c.CreatedAt,
                    FilePath = c.FilePath,
                    FileSize = c.FileSize,
                    Description = c.Description,
                    Type = c.Type,
                }).ToListAsync();
                List<DTOGallery.DTOList> result = new();
                foreach (var dto in dtos)
                {
                    // Each file is read whole from disk; a missing or unreadable file throws into
                    // the catch below, so the whole page is reported as failed.
                    byte[] imageBytes = File.ReadAllBytes(dto.FilePath);
                    // Lowercasing maps .JPG like .jpg; any extension outside the table becomes
                    // application/octet-stream.
                    string extension = Path.GetExtension(dto.FilePath).ToLower();
                    string mimeType = extension switch
                    {
                        ".jpg" or ".jpeg" => "image/jpeg",
                        ".png" => "image/png",
                        ".gif" => "image/gif",
                        ".bmp" => "image/bmp",
                        ".webp" => "image/webp",
                        _ => "application/octet-stream"
                    };
                    // Produces data:image/png;base64,<encoded bytes>, which can be used directly
                    // as an image source.
                    dto.FileBase64 = $"data:{mimeType};base64,{Convert.ToBase64String(imageBytes)}";
                    result.Add(dto);
                }
                // TotalRecords counts the filtered query before paging, while Total is this page's
                // size: with 35 matches and Take 10 they are 35 and 10.
                response.TotalRecords = await queryGalleries.CountAsync();
                response.Data = result;
                response.Total = result.Count;
                response.IsSuccess = true;
                response.Message = "Lista de contactos obtenida exitosamente";
            }
            catch (Exception e)
            {
                response.Message = e.Message;
                response.Exception = e.ToString();
            }
            return response;
        }

        public async Task<ResponseApiWithData<DTOGallery.DTOUpload>> Upload(VMGallery.VMUpload model)
        {
            ResponseApiWithData<DTOGallery.DTOUpload> response = new(new());
            try
            {
                // Seleccionar archivo
                ResponseApiWithData<string> filePathResponse = selectFile(model.Filter);
                // A failed selection is relayed with its own message and exception.
                if (!filePathResponse.IsSuccess)
                {
                    response.Message = filePathResponse.Message;
                    response.Exception = filePathResponse.Exception;
                    return response;
                }
                // Validar que el archivo exista
                FileInfo fileInfo = new FileInfo(filePathResponse.Data);
                if (!fileInfo.Exists)
                {
                    response.Message = "El archivo seleccionado no existe";
                    return response;
                }
                // Validar tamaño del archivo (máximo 15 MB)
                long maxFileSize = 15 * 1024 * 1024;
                if (fileInfo.Length > maxFileSize)
                {
                    response.Message = "El archivo seleccionado excede el tamaño máximo permitido de 15 MB";
                    return response;
                }
                // Guardar el archivo
                EntityGallery newGallery = new EntityGallery()
                {
                    Name = fileInfo.Name,
                    FileSize = fileInfo.Length,
                    Type = EntityGallery_Type.IMAGE,
                };
                // The stored copy is named by the GalleryId the entity holds at this point plus
                // the original extension, so the source name survives only in Name.
                string newPath = Path.Combine(SystemService.galleryPath, $"{newGallery.GalleryId}{fileInfo.Extension}");
                // The file is copied before the row is added, so FilePath already points to an
                // existing file when SaveChangesAsync runs.
                File.Copy(filePathResponse.Data, newPath, overwrite: true);
                newGallery.FilePath = newPath;
                db.Galleries.Add(newGallery);
                await db.SaveChangesAsync();
                // The image is read back from the stored copy, not the source, and encoded with
                // the same MIME table as List and Detail.
                byte[] imageBytes = File.ReadAllBytes(newPath);
                response.Data = new DTOGallery.DTOUpload()
                {
                    GalleryId = newGallery.GalleryId,
                    Name = newGallery.Name,
                    FilePath = newGallery.FilePath,
                    FileSize = newGallery.FileSize,
                    Type = newGallery.Type,
                    FileBase64 = $"data:{(fileInfo.Extension.ToLower() switch { ".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png", ".gif" => "image/gif", ".bmp" => "image/bmp", ".webp" => "image/webp", _ => "application/octet-stream" })};base64,{Convert.ToBase64String(imageBytes)}"
                };
                response.IsSuccess = true;
                response.Message = "Archivo subido correctamente";
            }
            catch (Exception e)
            {
                response.Message = e.Message;
                response.Exception = e.ToString();
            }
            return response;
        }

        public async Task<ResponseApiWithData<DTOGallery.DTODetail>> Detail(VMGallery.VMDetail model)
        {
            ResponseApiWithData<DTOGallery.DTODetail> response = new(new());
            try
            {
                // Lookup by id without tracking; no match gives the not-found message.
                EntityGallery? gallery = await db.Galleries.AsNoTracking().FirstOrDefaultAsync(c => c.GalleryId == model.GalleryId);
                if (gallery == null)
                {
                    response.Message = "Esta galería no existe";
                    return response;
                }
                // A row whose file is gone throws here and is reported through the catch.
                byte[] fileBytes = File.ReadAllBytes(gallery.FilePath);
                string extension = Path.GetExtension(gallery.FilePath).ToLower();
                string mimeType = extension switch
                {
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".png" => "image/png",
                    ".gif" => "image/gif",
                    ".bmp" => "image/bmp",
                    ".webp" => "image/webp",
                    _ => "application/octet-stream"
                };
                response.Data = new DTOGallery.DTODetail()
                {
                    GalleryId = gallery.GalleryId,
                    Name = gallery.Name,
                    FilePath = gallery.FilePath,
                    FileSize = gallery.FileSize,
                    Description = gallery.Description,
                    Type = gallery.Type,
                    CreatedAt = gallery.CreatedAt,
                    FileBase64 = $"data:{mimeType};base64,{Convert.ToBase64String(fileBytes)}"
                };
                response.IsSuccess = true;
                response.Message = "Detalle de la galería obtenido exitosamente";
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

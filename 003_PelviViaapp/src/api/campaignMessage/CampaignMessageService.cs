/*
 * Creates, updates, deletes and lists the messages of a campaign through the EF Core context,
 * wrapping every outcome in a response object instead of throwing. Each public method builds its
 * own response and validates against the database first. On any exception it copies the
 * exception's message and full text into that response. Create places a new message after the
 * campaign's existing ones by numbering it one past their count. List returns a filtered, sorted
 * page of rows, while All returns every message of a campaign and inlines each linked gallery
 * file, read from disk, as a base64 data URI.
 */
using Microsoft.EntityFrameworkCore;
using PelviVia.app.api.gallery;
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.campaignMessage {
    /// <summary>
    /// Holds the injected AppDbContext, which every method uses for its queries and saves.
    /// </summary>
    public class CampaignMessageService {
        private readonly AppDbContext db;
        public CampaignMessageService(VMSystem system, AppDbContext db) {
            this.db = db;
        }

#region CRUD
        /// <summary>
        /// Checks without tracking that the campaign exists, rejects a TEXT message that is null or
        /// empty, then inserts the row and saves. Failed validation returns early with only Message
        /// set, so IsSuccess keeps the ResponseApi default.
        /// </summary>
        public async Task<ResponseApi> Create(VMCampaignMessage.VMCreate model) {
            var response = new ResponseApi();
            try {
                var existsCampaign = await this.db.Campaigns.AsNoTracking().AnyAsync(c => c.CampaignId == model.CampaignId);
                if(!existsCampaign) {
                    response.Message = "Esta campaña no existe";
                    return response;
                }
                // Only the TEXT type requires content; other message types may pass an empty
                // Message, for example a message that carries only a GalleryId.
                if(model.MessageTypeId == EntityMessageType_Id.TEXT && model.Message.CMIsNullOrEmpty()) {
                    response.Message = "El mensaje de texto no puede estar vacío";
                    return response;
                }
                // Order is one past the number of messages already in the campaign, counted
                // synchronously before the insert: a campaign with 3 messages gives the new one
                // Order 4.
                var newCampaignMessage = new EntityCampaignMessage {
                    CampaignId  = model.CampaignId,
                    Order       = this.db.CampaignMessages.Count(c => c.CampaignId == model.CampaignId) + 1,
                    Message     = model.Message.CMTrimNull(),
                    MessageTypeId = model.MessageTypeId,
                    GalleryId   = model.GalleryId,
                };
                this.db.CampaignMessages.Add(newCampaignMessage);
                await this.db.SaveChangesAsync();
                response.IsSuccess = true;
                response.Message = "Mensaje creado exitosamente";
            } catch(Exception ex) {
                // Any exception, including one from SaveChangesAsync, becomes a failed response
                // that carries the exception message and its full ToString text.
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }
        /// <summary>
        /// Loads the tracked row by id, applies the same TEXT rule as Create, and overwrites type,
        /// message and gallery together, so sending a null GalleryId clears the link. Order and
        /// CampaignId are not changed here.
        /// </summary>
        public async Task<ResponseApi> Update(VMCampaignMessage.VMUpdate model) {
            var response = new ResponseApi();
            try {
                var campaignMessage = await this.db.CampaignMessages.FirstOrDefaultAsync(c => c.CampaignMessageId == model.CampaignMessageId);
                if(campaignMessage == null) {
                    response.Message = "Este mensaje no existe";
                    return response;
                }
                if(model.MessageTypeId == EntityMessageType_Id.TEXT && model.Message.CMIsNullOrEmpty()) {
                    response.Message = "El mensaje de texto no puede estar vacío";
                    return response;
                }
                campaignMessage.MessageTypeId = model.MessageTypeId;
                campaignMessage.Message = model.Message.CMTrimNull();
                campaignMessage.GalleryId = model.GalleryId;
                // UpdatedAt takes local server time from DateTime.Now.
                campaignMessage.UpdatedAt = DateTime.Now;
                this.db.CampaignMessages.Update(campaignMessage);
                await this.db.SaveChangesAsync();
                response.IsSuccess = true;
                response.Message = "Mensaje actualizado exitosamente";
            } catch(Exception ex) {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }
        /// <summary>
        /// Removes the message by id after confirming it exists; the campaign's other messages keep
        /// their Order values unchanged.
        /// </summary>
        public async Task<ResponseApi> Delete(VMCampaignMessage.VMDelete model) {
            var response = new ResponseApi();
            try {
                var campaignMessage = await this.db.CampaignMessages.FirstOrDefaultAsync(c => c.CampaignMessageId == model.CampaignMessageId);
                if(campaignMessage == null) {
                    response.Message = "Este mensaje no existe";
                    return response;
                }
                this.db.CampaignMessages.Remove(campaignMessage);
                await this.db.SaveChangesAsync();
                response.IsSuccess = true;
                response.Message = "Mensaje eliminado exitosamente";
            } catch(Exception ex) {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        /// <summary>
        /// Builds one query scoped to the campaign, narrows and sorts it, then reads one page and
        /// separately counts all matches.
        /// </summary>
        public async Task<ResponseApiWithListData<DTOCampaignMessage.DTOList>> List(VMCampaignMessage.VMList model) {
            var response = new ResponseApiWithListData<DTOCampaignMessage.DTOList>();
            try {
                var query = this.db.CampaignMessages.AsNoTracking().Where(c => c.CampaignId == model.CampaignId);
                if(!model.Filter.CMIsNullOrEmpty()) {
                    // The filter is trimmed and lowercased and then matched with Contains against
                    // the lowercased Message, so 'Hola' matches a message 'hola mundo'.
                    var filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;
                    query = query.Where(c => c.Message.ToLower().Contains(filter));
                }
                var sortOrder = model.SortOrder == OrderType.Asc;
                // SortField is compared to property names, and CreatedAt and UpdatedAt sort by
                // their tick columns. Any other value, including null, falls back to newest first
                // by CreatedAtTicks, whatever SortOrder says.
                switch(model.SortField) {
                    case nameof(EntityCampaignMessage.Message):
                        query = sortOrder ? query.OrderBy(c => c.Message) : query.OrderByDescending(c => c.Message);
                    break;
                    case nameof(EntityCampaignMessage.CreatedAt):
                        query = sortOrder ? query.OrderBy(c => c.CreatedAtTicks) : query.OrderByDescending(c => c.CreatedAtTicks);
                    break;
                    case nameof(EntityCampaignMessage.UpdatedAt):
                        query = sortOrder ? query.OrderBy(c => c.UpdatedAtTicks) : query.OrderByDescending(c => c.UpdatedAtTicks);
                    break;
                    default:
                        query = query.OrderByDescending(c => c.CreatedAtTicks);
                    break;
                }
                // Skip and Take are applied after sorting; with Skip 20 and Take 10 the page holds
                // matches 21 to 30.
                var list = await query.Skip(model.Skip).Take(model.Take).Select(c => new DTOCampaignMessage.DTOList {
                    CampaignMessageId = c.CampaignMessageId,
                    MessageTypeId     = c.MessageTypeId,
                    Order             = c.Order,
                    Message           = c.Message,
                    GalleryId         = c.GalleryId,
                    CreatedAt         = c.CreatedAt,
                    UpdatedAt         = c.UpdatedAt,
                }).ToListAsync();
                // TotalRecords counts the filtered query without paging, while Total below is only
                // the size of the returned page, for example 45 and 10.
                response.TotalRecords = await query.CountAsync();
                response.Data = list;
                response.Total = list.Count;
                response.IsSuccess = true;
                response.Message = "Lista de mensajes obtenida exitosamente";
            } catch(Exception ex) {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        /// <summary>
        /// Returns every message of the campaign with no paging and no OrderBy, so row order is
        /// whatever the database yields and the intended sequence is carried by the Order field.
        /// </summary>
        public async Task<ResponseApiWithListData<DTOCampaignMessage.DTOAll>> All(VMCampaignMessage.VMAll model) {
            var response = new ResponseApiWithListData<DTOCampaignMessage.DTOAll>();
            try {
                var campaignMessages = await this.db.CampaignMessages.AsNoTracking().Where(c => c.CampaignId == model.CampaignId).ToListAsync();
                var result = new List<DTOCampaignMessage.DTOAll>();
                foreach(var campaignMessage in campaignMessages) {
                    var newCampaignMessage = new DTOCampaignMessage.DTOAll {
                        CampaignMessageId = campaignMessage.CampaignMessageId,
                        MessageTypeId     = campaignMessage.MessageTypeId,
                        Order             = campaignMessage.Order,
                        Message           = campaignMessage.Message,
                    };
                    if(campaignMessage.GalleryId != null) {
                        // The gallery is looked up separately for each message. If no gallery row
                        // matches, or its file is gone, the message is still returned, just without
                        // Gallery.
                        var gallery = await this.db.Galleries.AsNoTracking().FirstOrDefaultAsync(g => g.GalleryId == campaignMessage.GalleryId);
                        // File.Exists guards the read. The whole file is loaded into memory and
                        // encoded, so each image adds about a third more than its own size to the
                        // response.
                        if(gallery != null && File.Exists(gallery.FilePath)) {
                            var fileInfo = new FileInfo(gallery.FilePath);
                            var bytes = File.ReadAllBytes(gallery.FilePath);
                            // The MIME type comes only from the lowercased extension, so '.JPG'
                            // maps to image/jpeg and any unlisted extension becomes
                            // application/octet-stream.
                            var contentType = fileInfo.Extension.ToLower() switch {
                                ".jpg" or ".jpeg" => "image/jpeg",
                                ".png"            => "image/png",
                                ".gif"            => "image/gif",
                                ".bmp"            => "image/bmp",
                                ".webp"           => "image/webp",
                                _                 => "application/octet-stream",
                            };
                            // FileBase64 is a complete data URI, for example
                            // 'data:image/png;base64,' followed by the encoded bytes, usable
                            // directly as an image source.
                            newCampaignMessage.Gallery = new DTOGallery.DTOUpload {
                                GalleryId    = gallery.GalleryId,
                                Name         = gallery.Name,
                                FilePath     = gallery.FilePath,
                                FileSize     = gallery.FileSize,
                                Type         = gallery.Type,
                                FileBase64   = "data:" + contentType + ";base64," + Convert.ToBase64String(bytes),
                            };
                        }
                    }
                    // Each message is added whether or not its gallery was resolved.
                    result.Add(newCampaignMessage);
                }
                response.Data = result;
                response.IsSuccess = true;
                response.Message = "Lista de mensajes obtenida exitosamente";
            } catch(Exception ex) {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

#endregion

    }
}

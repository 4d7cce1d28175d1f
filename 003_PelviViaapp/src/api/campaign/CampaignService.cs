/*
 * Creates, renames, deletes and lists campaigns and their ordered messages through the injected EF
 * Core context. Each method wraps its work in a try block and returns a response object, setting
 * IsSuccess only after the save or query completes. Validation failures return early with a
 * message and without setting IsSuccess, and nothing is written. Exceptions are caught and
 * reported in Message and Exception rather than rethrown. Each write method commits all of its
 * changes in a single SaveChangesAsync call.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.campaign
{
    public class CampaignService
    {
        private readonly AppDbContext db;

        /// <summary>
        /// The system parameter is accepted but not stored; only the database context is kept.
        /// </summary>
        public CampaignService(VMSystem system, AppDbContext db)
        {
            this.db = db;
        }

        public async Task<ResponseApi> Create(VMCampaign.VMCreate model)
        {
            ResponseApi response = new ResponseApi();

            try
            {
                // The duplicate check compares the trimmed input against stored names, and the
                // database runs the comparison.
                var campaignExist = await db.Campaigns.AnyAsync(c => c.Name == model.Name.CMTrim());
                if (campaignExist)
                {
                    response.Message = "Esta campaña ya existe";
                    return response;
                }

                // A null or empty name ends the call with this message, and nothing is saved.
                if (model.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacío";
                    return response;
                }

                //crear la campaña
                EntityCampaign campaign = new()
                {
                    Name = model.Name.CMTrim(),
                    Description = model.Description.CMTrimNull(),
                };


                //agregar los mensajes a la campaña
                var order = 1;
                // Orders start at 1 and follow the sequence of model.Messages, so three messages
                // get orders 1, 2 and 3. A TEXT message with empty text stops the whole create
                // before anything is saved.
                foreach (var message in model.Messages)
                {
                    if (message.MessageTypeId == EntityMessageType_Id.TEXT && message.Message.CMIsNullOrEmpty())
                    {
                        response.Message = "El mensaje de texto no puede estar vacío";
                        return response;
                    }

                    EntityCampaignMessage campaignMessage = new()
                    {
                        CampaignId = campaign.CampaignId,
                        Order = order++,
                        Message = message.Message.CMTrimNull(),
                        MessageTypeId = message.MessageTypeId,
                        GalleryId = message.GalleryId,
                    };

                    db.CampaignMessages.Add(campaignMessage);
                }

                // The campaign and every message added in the loop are written together by the one
                // SaveChangesAsync that follows.
                db.Campaigns.Add(campaign);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Campaña creada exitosamente";
            }
            catch (Exception ex)
            {
                // Message receives only the exception text, while Exception holds the full
                // ToString output with the stack trace.
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        public async Task<ResponseApi> Update(VMCampaign.VMUpdate model)
        {
            ResponseApi response = new ResponseApi();

            try
            {

                EntityCampaign? findCampaign = await db.Campaigns.FirstOrDefaultAsync(c => c.CampaignId == model.CampaignId);
                if (findCampaign == null)
                {
                    response.Message = "Esta campaña no existe";
                    return response;
                }

                // Excluding the campaign's own id lets a campaign be saved again with its current
                // name, while a name held by any other campaign is rejected.
                var campaignExist = await db.Campaigns.AnyAsync(c => c.Name == model.Name.CMTrim() && c.CampaignId != model.CampaignId);
                if (campaignExist)
                {
                    response.Message = "El nombre ya está en uso por otra campaña";
                    return response;
                }

                if (model.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacío";
                    return response;
                }

                findCampaign.Name = model.Name.CMTrim();
                findCampaign.Description = model.Description.CMTrimNull();
                // UpdatedAt is stamped with local time. Update changes only the name, description
                // and this timestamp, and leaves the campaign's messages untouched.
                findCampaign.UpdatedAt = DateTime.Now;

                db.Campaigns.Update(findCampaign);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Campaña actualizada exitosamente";

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        public async Task<ResponseApi> Delete(VMCampaign.VMDelete model)
        {
            ResponseApi response = new ResponseApi();

            try
            {
                // A missing id returns this message before any message rows are loaded or removed.
                EntityCampaign? findCampaign = await db.Campaigns.FirstOrDefaultAsync(c => c.CampaignId == model.CampaignId);
                if (findCampaign == null)
                {
                    response.Message = "Esta campaña no existe";
                    return response;
                }


                //eliminar mensajes de la campaña
                var findMessages = await db.CampaignMessages.Where(c => c.CampaignId == findCampaign.CampaignId).ToListAsync();
                // The messages are loaded and removed explicitly before the campaign itself. Both
                // removals are committed by the single save below.
                db.CampaignMessages.RemoveRange(findMessages);

                //eliminar la campaña
                db.Campaigns.Remove(findCampaign);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Campaña eliminada exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        public async Task<ResponseApiWithListData<DTOCampaign.DTOList>> List(VMCampaign.VMList model)
        {
            var response = new ResponseApiWithListData<DTOCampaign.DTOList>();

            try
            {
                // AsNoTracking is used because the query only reads, so the context does not track
                // the returned rows.
                var query = db.Campaigns.AsNoTracking();

                if (!model.Filter.CMIsNullOrEmpty())
                {
                    // The filter is trimmed and lowercased and then matched as a substring of the
                    // lowercased Name or Description, skipping null descriptions. For example, "
                    // Spring " becomes "spring" and matches a campaign named "Spring Sale".
                    var filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;

                    query = query.Where(c => c.Name.ToLower().Contains(filter) || (c.Description != null && c.Description.ToLower().Contains(filter)));
                }


                // Any SortOrder other than Asc sorts descending.
                bool sortOrder = model.SortOrder == OrderType.Asc;

                // SortField is compared against the DTO property names. CreatedAt and UpdatedAt
                // sort on their tick columns, and a null or unknown field falls back to
                // newest-created first.
                switch (model.SortField)
                {
                    case var value when value == nameof(DTOCampaign.DTOList.Name):
                        query = sortOrder ? query.OrderBy(c => c.Name) : query.OrderByDescending(c => c.Name);
                        break;
                    case var value when value == nameof(DTOCampaign.DTOList.Description):
                        query = sortOrder ? query.OrderBy(c => c.Description) : query.OrderByDescending(c => c.Description);
                        break;
                    case var value when value == nameof(DTOCampaign.DTOList.CreatedAt):
                        query = sortOrder ? query.OrderBy(c => c.CreatedAtTicks) : query.OrderByDescending(c => c.CreatedAtTicks);
                        break;
                    case var value when value == nameof(DTOCampaign.DTOList.UpdatedAt):
                        query = sortOrder ? query.OrderBy(c => c.UpdatedAtTicks) : query.OrderByDescending(c => c.UpdatedAtTicks);
                        break;
                    default:
                        query = query.OrderByDescending(c => c.CreatedAtTicks);
                        break;
                }


                // Paging is applied after filtering and sorting, so Skip 20 and Take 10 return the
                // 21st to 30th matching rows.
                var campaigns = await query.Skip(model.Skip).Take(model.Take)
                    .Select(c => new DTOCampaign.DTOList
                    {
                        CampaignId = c.CampaignId,
                        Name = c.Name,
                        Description = c.Description,
                        CreatedAt = c.CreatedAt,
                        UpdatedAt = c.UpdatedAt,
                    })
                    .ToListAsync();

                // The count runs on the filtered query without Skip and Take. TotalRecords
                // therefore counts every match, while Total below counts only the rows on this
                // page.
                response.TotalRecords = await query.CountAsync();
                response.Data = campaigns;

                response.Total = campaigns.Count;
                response.IsSuccess = true;
                response.Message = "Lista de envíos obtenida exitosamente";

            }
            catch (Exception ex)
            {

                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }
    }
}

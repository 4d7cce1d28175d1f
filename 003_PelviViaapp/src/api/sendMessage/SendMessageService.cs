using Microsoft.EntityFrameworkCore;
using System.Linq;
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.sendMessage;

public class SendMessageService
{
    private readonly AppDbContext db;

    #region Constructor
    public SendMessageService(VMSystem system, AppDbContext db)
    {
        this.db = db;
    }
    #endregion Constructor

    /// <summary>
    /// Adds a message to an existing send, appending it after the messages already there.
    /// </summary>
    public async Task<ResponseApi> Create(VMSendMessage.VMCreate model)
    {
        ResponseApi response = new ResponseApi();

        try
        {
            // Only existence is needed here, so the query is read-only and no entity is tracked.
            var existsSend = await db.Sends.AsNoTracking().AnyAsync(c => c.SendId == model.SendId);
            if (!existsSend)
            {
                response.Message = "Este envío no existe";
                return response;
            }

            // Only the text type requires non-empty text; other message types may be saved with an
            // empty message.
            if (model.MessageTypeId == EntityMessageType_Id.TEXT && model.Message.CMIsNullOrEmpty())
            {
                response.Message = "El mensaje de texto no puede estar vacío";
                return response;
            }


            EntitySendMessage entity = new()
            {
                SendId = model.SendId,
                Order = db.SendMessages.Count(c => c.SendId == model.SendId) + 1,
                Message = model.Message.CMTrimNull(),
                MessageTypeId = model.MessageTypeId,
                GalleryId = model.GalleryId
            };

            db.SendMessages.Add(entity);
            await db.SaveChangesAsync();

            // Reached only after the save succeeds; the validation returns above leave IsSuccess
            // unset while still carrying a message.
            response.IsSuccess = true;
            response.Message = "Mensaje creado exitosamente";

        }
        catch (Exception ex)
        {
            // Any failure, including one from the database save, is returned in the response
            // instead of being thrown, with the short text in Message and the full exception text
            // in Exception.
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }
    public async Task<ResponseApi> Update(VMSendMessage.VMUpdate model)
    {
        ResponseApi response = new ResponseApi();
        try
        {
            // Loaded with tracking so the edits below are persisted by SaveChangesAsync.
            var sendmessage = await db.SendMessages.FirstOrDefaultAsync(c => c.SendMessageId == model.SendMessageId);
            if (sendmessage is null)
            {
                response.Message = "Este mensaje no existe";
                return response;
            }

            if (model.MessageTypeId == EntityMessageType_Id.TEXT && model.Message.CMIsNullOrEmpty())
            {
                response.Message = "El mensaje de texto no puede estar vacío";
                return response;
            }

            // Only text, type and gallery are overwritten; SendId and Order keep their stored
            // values.
            sendmessage.Message = model.Message.CMTrimNull();
            sendmessage.MessageTypeId = model.MessageTypeId;
            sendmessage.GalleryId = model.GalleryId;
            db.SendMessages.Update(sendmessage);
            await db.SaveChangesAsync();

            response.IsSuccess = true;
            response.Message = "Mensaje actualizado exitosamente";

        }
        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }

    public async Task<ResponseApi> Delete(VMSendMessage.VMDelete model)
    {
        ResponseApi response = new ResponseApi();
        try
        {
            // A missing id is reported in the response rather than treated as an error.
            var sendmessage = await db.SendMessages.FirstOrDefaultAsync(c => c.SendMessageId == model.SendMessageId);
            if (sendmessage is null)
            {
                response.Message = "Este mensaje no existe";
                return response;
            }

            db.SendMessages.Remove(sendmessage);
            await db.SaveChangesAsync();

            response.IsSuccess = true;
            response.Message = "Mensaje eliminado exitosamente";

        }
        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }
    public async Task<ResponseApiWithListData<DTOSendMessage.DTOList>> List(VMSendMessage.VMList model)
    {
        ResponseApiWithListData<DTOSendMessage.DTOList> response = new ResponseApiWithListData<DTOSendMessage.DTOList>();
        try
        {
            // Results are always limited to the messages of a single send.
            var query = db.SendMessages.AsNoTracking()
                                        .Where(c => c.SendId == model.SendId);

            if (!model.Filter.CMIsNullOrEmpty())
            {
                string filter = model.Filter.CMTrim().CMToLower();
                // Both the stored text and the trimmed filter are lower-cased, which makes the
                // match a case-insensitive substring search.
                query = query.Where(c => c.Message.ToLower().Contains(filter));
            }

            bool asc = model.SortOrder == OrderType.Asc;

            // Field names must match exactly. Any other value, including null, sorts ascending by
            // Order and ignores SortOrder.
            switch (model.SortField)
            {
                case "Message":
                    query = asc ? query.OrderBy(c => c.Message) : query.OrderByDescending(c => c.Message);
                    break;
                case "Order":
                    query = asc ? query.OrderBy(c => c.Order) : query.OrderByDescending(c => c.Order);
                    break;
                default:
                    query = query.OrderBy(c => c.Order);
                    break;
            }

            // Paging is applied to a new expression and not assigned back, so query still
            // describes every filtered row for the count below.
            var data = await query.Skip(model.Skip)
                                  .Take(model.Take)
                                  .Select(c => new DTOSendMessage.DTOList
            {
                SendMessageId = c.SendMessageId,
                Order = c.Order,
                MessageTypeId = c.MessageTypeId,
                Message = c.Message,
                GalleryId = c.GalleryId,
            })
                .ToListAsync();


            // TotalRecords counts all filtered rows, while Total counts the page. With 25 matches,
            // Skip 20 and Take 10, Total is 5 and TotalRecords is 25.
            response.TotalRecords = await query.CountAsync();
            response.Data = data;
            response.Total = data.Count;
            response.IsSuccess = true;
            response.Message = "Lista de mensajes obtenida exitosamente";

        }

        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }

}

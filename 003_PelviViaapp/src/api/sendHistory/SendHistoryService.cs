/*
 * Reads send history for display by joining each history row to its state, its send-contact link,
 * its message and the linked contact. Each result is projected into a flat DTOSendHistory.DTOList
 * row. The query runs once and loads all matches without paging. Any exception is returned in the
 * response rather than thrown.
 */
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.database;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.DTO.DTOGeneric;

namespace PelviVia.app.api.sendHistory;

public class SendHistoryService
{
    private readonly AppDbContext db;

    public SendHistoryService(VMSystem system, AppDbContext db)
    {
        this.db = db;
    }

    #region CRUD
    public async Task<ResponseApiWithListData<DTOSendHistory.DTOList>> List(VMSendHistory.VMList model)
    {
        var response = new ResponseApiWithListData<DTOSendHistory.DTOList>();
        try
        {
            // All joins are inner joins, so a history row that lacks a matching state,
            // send-contact, message or contact is left out. The phone number comes from the
            // contact reached through the send-contact link. Each date bound is inclusive and is
            // skipped when null. DateFrom alone returns everything from that moment on, and with
            // no bounds every joined row is returned.
            var query = from history in db.SendHistories.AsNoTracking()
                        join state in db.SendHistoryStates.AsNoTracking() on history.SendHistoryStateId equals state.SendHistoryStateId
                        join sendContact in db.SendContacts.AsNoTracking() on history.SendContactId equals sendContact.SendContactId
                        join message in db.SendMessages.AsNoTracking() on history.SendMessageId equals message.SendMessageId
                        join contact in db.Contacts.AsNoTracking() on sendContact.ContactId equals contact.ContactId
                        where (model.DateFrom == null || history.CreatedAt >= model.DateFrom)
                        && (model.DateTo == null || history.CreatedAt <= model.DateTo)
                        select new DTOSendHistory.DTOList
                        {
                            SendHistoryId = history.SendHistoryId,
                            WhatsappMessageId = history.WhatsappMessageId,
                            IsSent = history.IsSent,
                            SentAt = history.SentAt,
                            SentAtTicks = history.SentAtTicks,
                            CreatedAt = history.CreatedAt,
                            CreatedAtTicks = history.CreatedAtTicks,
                            SendContactId = sendContact.SendContactId,
                            ContactPhoneNumbers = contact.PhoneNumbers,
                            SendMessageId = message.SendMessageId,
                            MessageTypeId = message.MessageTypeId,
                            Message = message.Message,
                            GalleryId = message.GalleryId,
                            SendHistoryStateId = history.SendHistoryStateId,
                            SendHistoryStateName = state.Name,
                            SendHistoryStateColor = state.Color,
                        };
            // No OrderBy is applied, so the rows come back in whatever order the database returns
            // them.
            List<DTOSendHistory.DTOList> list = await query.ToListAsync();

            // The list holds every matching row, so both counts are its size.
            response.Data = list;
            response.Total = list.Count;
            response.TotalRecords = list.Count;
            response.IsSuccess = true;
            response.Message = "Lista de historial de envíos obtenida exitosamente";
        }
        catch (Exception ex)
        {
            // On failure this block sets only Message and the full exception text; Data and the
            // counts are not set here.
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }
        return response;
    }
    #endregion
}

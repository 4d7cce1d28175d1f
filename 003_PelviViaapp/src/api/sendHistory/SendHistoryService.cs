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
    /// <summary>
    /// Returns history rows whose creation time lies between DateFrom and DateTo, both bounds
    /// inclusive. A null bound leaves that side open, so with both null every row comes back. The
    /// inner joins drop any row whose state, send contact, message or contact is missing.
    /// </summary>
    public async Task<ResponseApiWithListData<DTOSendHistory.DTOList>> List(VMSendHistory.VMList model)
    {
        var response = new ResponseApiWithListData<DTOSendHistory.DTOList>();
        try
        {
            var query = from a in db.SendHistories.AsNoTracking()
                        join bCh in db.SendHistoryStates.AsNoTracking() on a.SendHistoryStateId equals bCh.SendHistoryStateId
                        join c in db.SendContacts.AsNoTracking() on a.SendContactId equals c.SendContactId
                        join s in db.SendMessages.AsNoTracking() on a.SendMessageId equals s.SendMessageId
                        join d in db.Contacts.AsNoTracking() on c.ContactId equals d.ContactId
                        where (model.DateFrom == null || a.CreatedAt >= model.DateFrom)
                        && (model.DateTo == null || a.CreatedAt <= model.DateTo)
                        select new DTOSendHistory.DTOList
                        {
                            SendHistoryId = a.SendHistoryId,
                            WhatsappMessageId = a.WhatsappMessageId,
                            IsSent = a.IsSent,
                            SentAt = a.SentAt,
                            SentAtTicks = a.SentAtTicks,
                            CreatedAt = a.CreatedAt,
                            CreatedAtTicks = a.CreatedAtTicks,
                            SendContactId = c.SendContactId,
                            ContactPhoneNumbers = d.PhoneNumbers,
                            SendMessageId = s.SendMessageId,
                            MessageTypeId = s.MessageTypeId,
                            Message = s.Message,
                            GalleryId = s.GalleryId,
                            SendHistoryStateId = a.SendHistoryStateId,
                            SendHistoryStateName = bCh.Name,
                            SendHistoryStateColor = bCh.Color,
                        };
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
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }
        return response;
    }
    #endregion
}

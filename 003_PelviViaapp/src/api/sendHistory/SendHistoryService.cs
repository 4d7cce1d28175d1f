using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.database;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;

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
        var query = from a in db.SendHistory
                    join bCh in db.SendHistoryState on a.LastSendState equals bCh.Id
                    join c in db.SendContact on a.IdSendContact equals c.Id
                    join s in db.SendMessage on c.IdSendMessage equals s.Id
                    join d in db.Contact on c.IdContact equals d.Id
                    where (model.DateFrom == null || a.TSCreate >= model.DateFrom)
                    && (model.DateTo == null || a.TSCreate <= model.DateTo)
                    select new
                    {
                        a.Id,
                        a.TSCreate,
                        a.TSLastChange,
                        a.LastSendState,
                        State = bCh.State,
                        FullStateType = bCh.FullStateType,
                        c.IdSendMessage,
                        CampaingName = s.Name,
                        ContactName = d.Name,
                        StatusSendOrScheduled = c.StatusSendOrScheduled
                    };
        var queryResult = await query.ToListAsync();

        // Both counts run the same filtered query again, so the total and filtered counts always
        // equal each other.
        int recordsTotal = await query.CountAsync();
        int recordsFiltered = await query.CountAsync();

        List<DTOSendHistory.DTOList> list = queryResult.Select(a => new DTOSendHistory.DTOList
        {
            Id = a.Id,
            TSCreate = a.TSCreate,
            TSLastChange = a.TSLastChange,
            LastSendState = a.LastSendState,
            State = a.State,
            FullStateType = a.FullStateType,
            IdSendMessage = a.IdSendMessage,
            CampaingName = a.CampaingName,
            ContactName = a.ContactName,
            StatusSendOrScheduled = a.StatusSendOrScheduled,
        }).ToList();

        // PageIndex and PageSize are echoed from the request. The list holds every matching row.
        return new ResponseApiWithListData<DTOSendHistory.DTOList>
        {
            Success = true,
            StatusCode = 200,
            Message = "Success",
            PageIndex = model.PageIndex,
            PageSize = model.PageSize,
            Data = list,
            DataCountTotal = recordsTotal,
            DataCountFiltered = recordsFiltered
        };
    }
    #endregion
}

using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.database;
using PelviVia.app.shared.enums;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;

namespace PelviVia.app.api.sendContact;

public class SendContactService
{
    private readonly VMSystem system;
    private readonly AppDbContext db;

    public SendContactService(VMSystem system, AppDbContext db)
    {
        this.system = system;
        this.db = db;
    }

    #region CRUD
    /// <summary>
    /// Adds a contact to a message's send list with the Scheduled status. Checks run in order:
    /// message id, then message row, then contact id, then contact row. The first failure returns
    /// and nothing is written. For example, with both ids at 0 only the IdSendMessage error is
    /// reported.
    /// </summary>
    public async Task<ResponseApi> Create(VMSendContact.VMCreate model)
    {
        // A validation failure comes back as an error response carrying HTTP 200 and is not
        // thrown.
        if (model.IdSendMessage == 0) return new ResponseApiError(System.Net.HttpStatusCode.OK, "IdSendMessage not be empty");

        EntitySendMessage? sendMessage = await db.SendMessage.Where(a => a.Id == model.IdSendMessage).FirstOrDefaultAsync();
        if (sendMessage == null) return new ResponseApiError(System.Net.HttpStatusCode.OK, "Send Message not found");

        if (model.IdContact == 0) return new ResponseApiError(System.Net.HttpStatusCode.OK, "IdContact not be empty");

        EntityContact? contact = await db.Contact.Where(a => a.Id == model.IdContact).FirstOrDefaultAsync();
        if (contact == null) return new ResponseApiError(System.Net.HttpStatusCode.OK, "Contact not found");


        // The campaign type is copied from the message when the row is created, so a later change
        // to the message does not reach this row. The status is stored as the enum member's name
        // text.
        EntitySendContact entity = new EntitySendContact
        {
            IdSendMessage = model.IdSendMessage,
            IdContact = model.IdContact,
            StatusSendOrScheduled = (EnumSIStatusSendOrScheduled.Scheduled.ToString()),
            ValidateWhatsapp = model.ValidateWhatsapp,
            IdCampaingType = sendMessage.IdCampaingType
        };

        db.SendContact.Add(entity);
        await db.SaveChangesAsync();

        return new ResponseApi
        {
            Success = true,
            StatusCode = 200,
            Message = "Contact created with success"
        };
    }

    /// <summary>
    /// Only NotValidWhatsapp is changed. Every other field keeps its stored value.
    /// </summary>
    public async Task<ResponseApi> Update(VMSendContact.VMUpdate model)
    {
        EntitySendContact? entity = await db.SendContact.Where(a => a.Id == model.Id).FirstOrDefaultAsync();
        if (entity == null) return new ResponseApiError(System.Net.HttpStatusCode.OK, "entity not found");

        entity.NotValidWhatsapp = model.NotValidWhatsapp;

        await db.SaveChangesAsync();

        return new ResponseApi
        {
            Success = true,
            StatusCode = 200,
            Message = "Send contact updated with success"
        };
    }
    /// <summary>
    /// An unknown id returns an error and writes nothing.
    /// </summary>
    public async Task<ResponseApi> Delete(VMSendContact.VMDelete model)
    {
        EntitySendContact? entity = await db.SendContact.Where(a => a.Id == model.Id).FirstOrDefaultAsync();
        if (entity == null) return new ResponseApiError(System.Net.HttpStatusCode.OK, "entity not found");

        db.SendContact.Remove(entity);
        await db.SaveChangesAsync();

        return new ResponseApi
        {
            Success = true,
            StatusCode = 200,
            Message = "Send Contact deleted with success"
        };
    }
    /// <summary>
    /// Lists every send contact of one message, ordered by id. DeleteContact is true when the
    /// contact is deleted or blocked, and those rows still appear in the list.
    /// </summary>
    public async Task<ResponseApiWithListData<DTOSendContact.DTOList>> List(VMSendContact.VMList model)
    {
        var query = from a in db.SendContact
                    join b in db.Contact on a.IdContact equals b.Id
                    where a.IdSendMessage == model.IdSendMessage
                    select new
                    {
                        a.Id,
                        a.IdSendMessage,
                        a.IdContact,
                        DeleteContact = b.Deleted == true || b.Blocked == true,
                        NameContact = b.Name,
                        PhoneContact = b.WhatsappIdPhone,
                        a.StatusSendOrScheduled,
                        a.ErrorMessage,
                        a.ValidateWhatsapp,
                        a.NotValidWhatsapp
                    };

        query = query.OrderBy(a => a.Id);
        var queryResult = await query.ToListAsync();

        // Each count runs the ordered query again, synchronously, so both counts equal each other.
        int recordsTotal = query.Count();
        int recordsFiltered = query.Count();

        List<DTOSendContact.DTOList> list = queryResult.Select(a => new DTOSendContact.DTOList
        {
            Id = a.Id,
            IdSendMessage = a.IdSendMessage,
            IdContact = a.IdContact,
            DeleteContact = a.DeleteContact,
            NameContact = a.NameContact,
            PhoneContact = a.PhoneContact,
            StatusSendOrScheduled = a.StatusSendOrScheduled,
            ErrorMessage = a.ErrorMessage,
            ValidateWhatsapp = a.ValidateWhatsapp,
            NotValidWhatsapp = a.NotValidWhatsapp
        }).ToList();

        return new ResponseApiWithListData<DTOSendContact.DTOList>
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

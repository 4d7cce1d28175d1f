/*
 * Creates, updates, deletes and lists the rows that link a send to a contact, working directly on
 * the shared AppDbContext. Each method wraps its work in a try block and reports the outcome in
 * the returned object instead of throwing. Not-found cases fill in only the message, and caught
 * exceptions fill in the message and the exception text. IsSuccess is set true only after the
 * database work completes. The list method builds one filtered, ordered query and runs it twice:
 * once for the requested page and once for the full count.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;
using System;
using System.Linq;
using System.Collections.Generic;

namespace PelviVia.app.api.sendContact
{
    public class SendContactService
    {
        private readonly AppDbContext db;

        public SendContactService(VMSystem system, AppDbContext db)
        {
            this.db = db;
        }

        public async Task<ResponseApi> Create(VMSendContact.VMCreate model)
        {
            ResponseApi response = new();
            try
            {

                // Only the send's existence is checked here, with a read-only AnyAsync so no
                // entity is loaded or tracked. An unknown SendId returns before anything is added.
                var validateExistSend = await db.Sends
                    .AsNoTracking()
                    .AnyAsync(c => c.SendId == model.SendId);
                if (!validateExistSend)
                {
                    response.Message = "Este envío no existe";
                    return response;
                }

                var sendContactCreate = new EntitySendContact()
                {
                    SendId = model.SendId,
                    ContactId = model.ContactId
                };
                db.SendContacts.Add(sendContactCreate);
                // The row is written only by this save. If it fails, the catch block reports the
                // error and this method never sets IsSuccess.
                await db.SaveChangesAsync();
                response.IsSuccess = true;
                response.Message = "Contacto creado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        public async Task<ResponseApi> Update(VMSendContact.VMUpdate model)
        {
            ResponseApi response = new();
            try
            {
                // The row is loaded with tracking so the context sees the change to ContactId
                // below. ContactId is the only value copied from the model.
                var sendContact = await db.SendContacts
                .FirstOrDefaultAsync(c => c.SendContactId == model.SendContactId);

                if (sendContact == null)
                {
                    response.Message = "Este contacto no existe";
                    return response;
                }

                sendContact.ContactId = model.ContactId;

                // Update marks the entity and all its properties as modified, so the save writes
                // every column of the row, not just ContactId.
                db.SendContacts.Update(sendContact);
                await db.SaveChangesAsync();
                response.IsSuccess = true;
                response.Message = "Contacto actualizado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        public async Task<ResponseApi> Delete(VMSendContact.VMDelete model)
        {
            ResponseApi response = new();
            try
            {
                var sendContact = await db.SendContacts
                .FirstOrDefaultAsync(c => c.SendContactId == model.SendContactId);

                if (sendContact == null)
                {
                    response.Message = "Este contacto no existe";
                    return response;
                }

                // Remove only marks the tracked row as deleted; the following SaveChangesAsync
                // issues the actual delete.
                db.SendContacts.Remove(sendContact);
                await db.SaveChangesAsync();
                response.IsSuccess = true;
                response.Message = "Contacto eliminado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        public async Task<ResponseApiWithListData<DTOSendContact.DTOList>> List(VMSendContact.VMList model)
        {
            ResponseApiWithListData<DTOSendContact.DTOList> response = new();
            try
            {
                var query = db.SendContacts
                    .AsNoTracking()
                    .Where(c => c.SendId == model.SendId);


                // An empty filter adds no condition. Otherwise the trimmed, lowercased text must
                // appear in the contact's Name or PhoneNumbers, which are also lowercased, so "
                // Rosa " matches a Name of "ROSA".
                if (!model.Filter.CMIsNullOrEmpty())
                {
                    var filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;
                    query = query.Where(c =>
                        c.Contact!.Name.ToLower().Contains(filter) ||
                        c.Contact!.PhoneNumbers.ToLower().Contains(filter));
                }

                // Any SortOrder other than Asc sorts descending. SortField is matched exactly, so
                // "name" falls to the default, which orders by ContactId ascending and ignores
                // SortOrder.
                bool sortOrder = model.SortOrder == OrderType.Asc;
                switch (model.SortField)
                {
                    case "Name":
                        query = sortOrder ? query.OrderBy(c => c.Contact!.Name) : query.OrderByDescending(c => c.Contact!.Name);
                        break;
                    case "PhoneNumbers":
                        query = sortOrder ? query.OrderBy(c => c.Contact!.PhoneNumbers) : query.OrderByDescending(c => c.Contact!.PhoneNumbers);
                        break;
                    default:
                        query = query.OrderBy(c => c.ContactId);
                        break;
                }

                // Skip and Take come after ordering, so pages follow the chosen sort. The
                // projection reads contact and group fields through navigation properties inside
                // the same query.
                var paginatedQuery = query
                 .Skip(model.Skip)
                 .Take(model.Take)
                    .Select(c => new DTOSendContact.DTOList()
                    {
                        SendContactId = c.SendContactId,
                        ContactId = c.ContactId,
                        Name = c.Contact!.Name,
                        PhoneNumbers = c.Contact!.PhoneNumbers,
                        Dni = c.Contact!.Dni,
                        Description = c.Contact!.Description,
                        IsEnabled = c.Contact!.IsEnabled,
                        IsBlacklist = c.Contact!.IsBlacklist,
                        ContactGroupId = c.Contact!.ContactGroupId,
                        ContactGroupName = c.Contact!.ContactGroup!.Name,
                        CreatedAt = c.Contact!.CreatedAt,
                        UpdatedAt = c.Contact!.UpdatedAt
                    });

                var data = await paginatedQuery.ToListAsync();

                // Counting the unpaged query makes TotalRecords the number of all matches, while
                // Total is the page size. For example, with 45 matches, Skip 40 and Take 10 give 5
                // rows, so Total is 5 and TotalRecords is 45.
                response.TotalRecords = await query.CountAsync();
                response.Data = data;
                response.Total = data.Count;
                response.IsSuccess = true;
                response.Message = "Lista de contactos obtenida exitosamente";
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

/*
 * Serves two lookup lists, contacts and contact groups, from the shared database context. Each
 * query runs without change tracking, can be narrowed by a lowercased text filter, is ordered
 * newest first and is projected to a small DTO. Both methods catch any exception and return it in
 * the response, so callers check IsSuccess instead of handling a throw.
 */
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.VM.VMGeneric;
using static PelviVia.app.shared.extensions.StringExtension;

namespace PelviVia.app.api.combo
{
    public class ComboService
    {
        private readonly AppDbContext db;

        public ComboService(VMSystem system, AppDbContext db)
        {
            this.db = db;
        }

        public async Task<ResponseApiWithListData<DTOCombo.DTOContacts>> Contacts(VMCombo.VMContacts model)
        {
            ResponseApiWithListData<DTOCombo.DTOContacts> response = new ResponseApiWithListData<DTOCombo.DTOContacts>();
            try
            {
                var query = db.Contacts.AsNoTracking();
                // With no filter text, every row is returned.
                if (!model.Filter.CMIsNullOrEmpty())
                {
                    // Lowercasing here and on the columns makes the match case-insensitive, so
                    // "ana" finds "ANA". The ?? keeps the filter from being null.
                    string filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;
                    // A row matches when the text appears anywhere in its name or its phone
                    // numbers string.
                    query = query.Where(c => c.Name.ToLower().Contains(filter) || c.PhoneNumbers.ToLower().Contains(filter));
                }
                // A higher CreatedAtTicks means a later creation, so the newest rows come first.
                // Only the projected fields are read.
                response.Data = await query.OrderByDescending(c => c.CreatedAtTicks).Select(c => new DTOCombo.DTOContacts
                {
                    ContactId = c.ContactId,
                    Name = c.Name,
                    PhoneNumbers = c.PhoneNumbers,
                }).ToListAsync();
                response.IsSuccess = true;
                response.Message = "Lista de grupos de contactos obtenida exitosamente";
            }
            catch (Exception ex)
            {
                // On failure, Data is not set and IsSuccess is not set to true.
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        public async Task<ResponseApiWithListData<DTOCombo.DTOContactGroups>> ContactGroups(VMCombo.VMContactGroups model)
        {
            ResponseApiWithListData<DTOCombo.DTOContactGroups> response = new ResponseApiWithListData<DTOCombo.DTOContactGroups>();
            try
            {
                var query = db.ContactGroups.AsNoTracking();
                if (!model.Filter.CMIsNullOrEmpty())
                {
                    string filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;
                    // The null check lets groups without a description still match by name alone.
                    query = query.Where(c => c.Name.ToLower().Contains(filter) || (c.Description != null && c.Description.ToLower().Contains(filter)));
                }
                response.Data = await query.OrderByDescending(c => c.CreatedAtTicks).Select(c => new DTOCombo.DTOContactGroups
                {
                    ContactGroupId = c.ContactGroupId,
                    Name = c.Name,
                }).ToListAsync();
                response.IsSuccess = true;
                response.Message = "Lista de grupos de contactos obtenida exitosamente";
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

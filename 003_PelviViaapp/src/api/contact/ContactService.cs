/*
 * Manages contacts through the Entity Framework context: it creates, updates and deletes single
 * contacts, lists them with search, sort and paging, lists one group's contacts, and imports
 * contacts in bulk from an Excel sheet read with MiniExcel. Each public method builds a response
 * object and stops at the first failed check, putting a Spanish message in it. Any exception is
 * caught into Message and Exception instead of being thrown. Create and Update store one phone as
 * "+code number", while Import joins up to three such strings with commas through GetPhoneNumber.
 * The injected context is the only state the methods share.
 */
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;

namespace PelviVia.app.api.contact;

/// <summary>
/// Holds no state of its own beyond the database context passed to the constructor.
/// </summary>
public class ContactService
{
    private readonly AppDbContext db;

    public ContactService(VMSystem system, AppDbContext db)
    {
        this.db = db;
    }
    
    /// <summary>
    /// Runs the checks in a fixed order: group exists, then name, code and number are present, then
    /// code and number are all digits. It then saves a new enabled contact. A failing check returns
    /// its message without ever setting IsSuccess.
    /// </summary>
    public async Task<ResponseApi> Create(VMContact.VMCreate model)
    {
        ResponseApi response = new ResponseApi();
        try
        {
            // verificar la existencia del grupo de contacto
            bool existGroup = await db.ContactGroups
                .AnyAsync(cg => cg.ContactGroupId == model.ContactGroupId);
            
            // The group check runs before any field check, so a missing group is reported even
            // when the fields are also empty.
            if (!existGroup)
            {
                response.Message = "El grupo de contacto no existe, por favor crearlo primero";
                return response;
            }

            // Validaciones
            if (model.Name.CMIsNullOrEmpty())
            {
                response.Message = "El nombre no puede estar vacio";
                return response;
            }

            if (model.PhoneCode.CMIsNullOrEmpty())
            {
                response.Message = "El codigo de telefono no puede estar vacio";
                return response;
            }
            
            if (model.PhoneNumber.CMIsNullOrEmpty())
            {
                response.Message = "El telefono no puede estar vacio";
                return response;
            }

            // The digit checks come after the emptiness checks, so an empty code is reported as
            // empty, not as invalid.
            if (!model.PhoneCode.CMAllIsDigit())
            {
                response.Message = "El codigo de telefono es invalido";
                return response;
            }

            if (!model.PhoneNumber.CMAllIsDigit())
            {
                response.Message = "El telefono es invalido";
                return response;
            }
            
            // guardar en la base de datos
            EntityContact entity = new EntityContact()
            {
                Name = model.Name.CMTrim(),
                PhoneNumbers = "+" + model.PhoneCode.CMTrim() + " " + model.PhoneNumber.CMTrim(),
                Dni = model.Dni.CMTrimNull(),
                Description = model.Description.CMTrimNull(),
                IsEnabled = true,
                ContactGroupId = model.ContactGroupId
            };
            // Example: code "591" and number "70012345" are stored as "+591 70012345". Dni and
            // Description go through CMTrimNull, while Name and the phone parts go through CMTrim.
            db.Contacts.Add(entity);
            await db.SaveChangesAsync();
            response.IsSuccess = true;
            response.Message = "Contacto creado exitosamente";
        }
        catch (Exception e)
        {
            response.Message = e.Message;
            response.Exception = e.ToString();
        }
        return response;
    }

    /// <summary>
    /// Loads the tracked contact by id and runs the same field checks as Create, but checks the
    /// number before the code. When both are bad, the message differs from Create's. The contact's
    /// group is taken from the model without checking that the group exists.
    /// </summary>
    public async Task<ResponseApi> Update(VMContact.VMUpdate model)
    {
        ResponseApi response = new ResponseApi();
        try
        {
            // obtener el contacto del id
            var contact = await db.Contacts.FirstOrDefaultAsync(c => c.ContactId == model.ContactId);
            // validar si el contacto existe
            if (contact == null)
            {
                // Returned before any field check, so an unknown id is reported first.
                response.Message = "Este contacto no existe";
                return response;
            }

            // validaciones
            if (model.Name.CMIsNullOrEmpty())
            {
                response.Message = "El nombre no puede estar vacio";
                return response;
            }
            
            if (model.PhoneNumber.CMIsNullOrEmpty())
            {
                response.Message = "El telefono no puede estar vacio";
                return response;
            }
            
            if (model.PhoneCode.CMIsNullOrEmpty())
            {
                response.Message = "El codigo de telefono no puede estar vacio";
                return response;
            }
            
            if (!model.PhoneNumber.CMAllIsDigit()) {
                response.Message = "El telefono es invalido";
                return response;
            }
            
            if (!model.PhoneCode.CMAllIsDigit()) {
                response.Message = "El codigo de telefono es invalido";
                return response;
            }

            // guardar en la base de datos
            contact.Name = model.Name.CMTrim();
            // The phone is rebuilt from code and number each time, in the same "+code number" form
            // that Create uses.
            contact.PhoneNumbers = "+" + model.PhoneCode.CMTrim() + " " + model.PhoneNumber.CMTrim();
            contact.Dni = model.Dni.CMTrimNull();
            contact.Description = model.Description.CMTrimNull();
            // Unlike Create, which always enables a new contact and never sets the blacklist flag,
            // Update copies both flags from the model.
            contact.IsEnabled = model.IsEnabled;
            contact.IsBlacklist = model.IsBlacklist;
            contact.ContactGroupId = model.ContactGroupId;
            // The entity is already tracked from the query above, so Update marks it modified and
            // SaveChangesAsync writes the new values.
            db.Contacts.Update(contact);
            await db.SaveChangesAsync();
            response.IsSuccess = true;
            response.Message = "Contacto actualizado exitosamente";
        }
        catch (Exception e)
        {
            response.Message = e.Message;
            response.Exception = e.ToString();
        }
        return response;
    }

    /// <summary>
    /// Looks the contact up by id and removes it. An unknown id returns a message instead of an
    /// exception.
    /// </summary>
    public async Task<ResponseApi> Delete(VMContact.VMDelete model)
    {
        ResponseApi response = new ResponseApi();
        try
        {
            // obtener el contacto del id
            var contact = await db.Contacts
                .FirstOrDefaultAsync(c => c.ContactId == model.ContactId);
            // validar si el contacto existe
            if (contact == null)
            {
                response.Message = "Este contacto no existe";
                return response;
            }

            // eliminar el contacto
            db.Contacts.Remove(contact);
            await db.SaveChangesAsync();
            response.IsSuccess = true;
            response.Message = "Contacto eliminado exitosamente";
        }
        catch (Exception e)
        {
            response.Message = e.Message;
            response.Exception = e.ToString();
        }
        return response;
    }

    /// <summary>
    /// Joins contacts to their groups, then applies the optional text filter, sorting and Skip/Take
    /// paging. The query runs once for the page and once more for the full count.
    /// </summary>
    public async Task<ResponseApiWithListData<DTOContact.DTOList>> List(
        VMContact.VMList model)
    {
        ResponseApiWithListData<DTOContact.DTOList> response =
            new ResponseApiWithListData<DTOContact.DTOList>();
        try
        {
            // Both sources are read without tracking, because the results are only projected into
            // DTOs.
            IQueryable<EntityContact> queryContact = db.Contacts.AsNoTracking();
            IQueryable<EntityContactGroup> queryContactGroup = db.ContactGroups.AsNoTracking();
            
            // combinar la entidad contacto con la entidad grupo de contacto utilizando join
            var querySelect = 
                queryContact.Join(queryContactGroup, 
                    contact => contact.ContactGroupId, 
                    contactGroup => contactGroup.ContactGroupId, 
                    (contact, contactGroup) => new
                    {
                        // Seleccionamos los campos que queremos de los resultados
                        contact = contact,
                        contactGroup = contactGroup
                    });

            // verificar si llego el filtro de busqueda
            if (!model.Filter.CMIsNullOrEmpty())
            {
                // recuperar el filtro de busqueda
                string filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;

                // aplicar el filtro de busqueda
                querySelect = querySelect.Where(
                    c => c.contact.Name.ToLower().Contains(filter) 
                         || c.contact.PhoneNumbers.ToLower().Contains(filter) 
                         || (c.contact.Dni != null && c.contact.Dni.ToLower().Contains(filter))
                         || (c.contact.Description != null && c.contact.Description.ToLower().Contains(filter))
                         || c.contactGroup.Name.ToLower().Contains(filter)
                );
            }

            // determinar si es ascendente o descendente
            // 1: ascendente, 0: descendente
            bool isSortOrder = model.SortOrder == OrderType.Asc;

            // ordenar los resultados
            switch (model.SortField)
            {
                // SortField is matched against property names through nameof, so renaming an
                // entity property changes the string callers must send.
                case nameof(EntityContact.Name):
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contact.Name)
                        : querySelect.OrderByDescending(c => c.contact.Name);
                    break;

                case nameof(EntityContact.PhoneNumbers):
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contact.PhoneNumbers)
                        : querySelect.OrderByDescending(c => c.contact.PhoneNumbers);
                    break;

                case nameof(EntityContact.Dni):
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contact.Dni)
                        : querySelect.OrderByDescending(c => c.contact.Dni);
                    break;

                case nameof(EntityContact.IsEnabled):
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contact.IsEnabled)
                        : querySelect.OrderByDescending(c => c.contact.IsEnabled);
                    break;
                
                case nameof(EntityContact.IsBlacklist):
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contact.IsBlacklist)
                        : querySelect.OrderByDescending(c => c.contact.IsBlacklist);
                    break;                

                // This is a literal string rather than a nameof, because the group name sits on
                // the joined group, not on the contact.
                case "ContactGroupName":
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contactGroup.Name)
                        : querySelect.OrderByDescending(c => c.contactGroup.Name);
                    break;

                // Sorting by CreatedAt uses the CreatedAtTicks column rather than CreatedAt
                // itself.
                case nameof(EntityContact.CreatedAt):
                    querySelect = isSortOrder
                        ? querySelect.OrderBy(c => c.contact.CreatedAtTicks)
                        : querySelect.OrderByDescending(c => c.contact.CreatedAtTicks);
                    break;
                
                // An unknown or missing SortField ignores SortOrder and always lists the newest
                // contacts first.
                default:
                    querySelect = querySelect.OrderByDescending(c => c.contact.CreatedAtTicks);
                    break;
            }

            // paginar los resultados
            var querySkip = querySelect
                .Skip(model.Skip)
                .Take(model.Take);
            
            // recuperar los resultados
            List<DTOContact.DTOList> listData = await querySkip
                .Select(c => new DTOContact.DTOList()
                {
                    ContactId = c.contact.ContactId,
                    Name = c.contact.Name,
                    PhoneNumbers = c.contact.PhoneNumbers,
                    Dni = c.contact.Dni,
                    Description = c.contact.Description,
                    IsEnabled = c.contact.IsEnabled,
                    IsBlacklist = c.contact.IsBlacklist,
                    ContactGroupId = c.contactGroup.ContactGroupId,
                    ContactGroupName = c.contactGroup.Name,
                    CreatedAt = c.contact.CreatedAt,
                    UpdatedAt = c.contact.UpdatedAt
                })
                .ToListAsync();
            // Example: 45 matching contacts with Skip 40 and Take 10 give Data of 5 items, Total 5
            // and TotalRecords 45. The count uses querySelect before paging, so the filter applies
            // but Skip/Take do not.
            response.Data = listData;
            response.TotalRecords = await querySelect.CountAsync();
            response.Total = listData.Count;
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

    /// <summary>
    /// Reads the sheet row by row, after the header row. Each row is checked, its group is resolved
    /// or created, and the contact is either updated by exact name or added. Every row is saved as
    /// soon as it is processed, so when a later row fails its check, the earlier rows are already
    /// stored. The loop also stops at that row, and the response carries only its message.
    /// </summary>
    public async Task<ResponseApi> Import(VMContact.VMImport model)
    {
        ResponseApi response = new ResponseApi();
        try
        {
            // obtenemos el contactGroupDefault
            EntityContactGroup? contactGroupDefault = await db.ContactGroups
                .FirstOrDefaultAsync(cg => cg.IsDefault == true);
            
            // si no existe el contactGroupDefault, lo creamos
            if (contactGroupDefault is null)
            {
                // The default group is only added to the context here. It is written by the first
                // SaveChangesAsync inside the loop, so a sheet with no data rows saves nothing.
                contactGroupDefault = new EntityContactGroup()
                {
                    Name = "Sin grupo",
                    IsEnabled = true,
                    IsDefault = true
                };
                db.ContactGroups.Add(contactGroupDefault);
            }
            
            // leer el excel usando dynamic
            foreach (dynamic row in MiniExcel.Query(model.FilePath, useHeaderRow: true))
            {
                // convertimos la fila a un diccionario de datos
                // { "Name": "John Doe", "PhoneNumber1": "123456789", ... }
                IDictionary<string, object> rowData = (IDictionary<string, object>)row;
                
                // Cells are read by position, not by header name, in this column order: name,
                // number 1, code 1, number 2, code 2, number 3, code 3, Dni, group. Each number
                // comes before its code. Reordering the sheet's columns changes what each field
                // receives.
                var findCell = new
                {
                    Name = rowData.Values.ToArray()[0].CMToString(),
                    PhoneNumber1 = rowData.Values.ToArray()[1].CMToString(),
                    PhoneCode1 = rowData.Values.ToArray()[2].CMToString(),
                    PhoneNumber2 = rowData.Values.ToArray()[3].CMToString(),
                    PhoneCode2 = rowData.Values.ToArray()[4].CMToString(),
                    PhoneNumber3 = rowData.Values.ToArray()[5].CMToString(),
                    PhoneCode3 = rowData.Values.ToArray()[6].CMToString(),
                    Dni = rowData.Values.ToArray()[7].CMToString(),
                    ContactGroup = rowData.Values.ToArray()[8].CMToString(),
                };
                
                // Only the name and the first number are checked. The second and third numbers and
                // their codes are handled by GetPhoneNumber without rejecting the row.
                if (findCell.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacio";
                    return response;
                }

                if (findCell.PhoneNumber1.CMIsNullOrEmpty())
                {
                    response.Message = "El numero 1 no puede estar vacio. Contacto: " + findCell.Name;
                    return response;
                }

                if (!findCell.PhoneNumber1.CMAllIsDigit())
                {
                    response.Message = "El numero 1 es invalido. Contacto: " + findCell.Name;
                    return response;
                }

                EntityContactGroup? contactGroup = null;

                // A blank group cell uses the default group. Otherwise the group is looked up by
                // exact name and, if absent, added as a new enabled group that is saved together
                // with this row's contact.
                if (findCell.ContactGroup.CMIsNullOrEmpty())
                {
                    contactGroup = contactGroupDefault;
                }
                else
                {
                    contactGroup = await db.ContactGroups
                        .FirstOrDefaultAsync(cg => cg.Name == findCell.ContactGroup);
                    // creamos el grupo si no existe
                    if (contactGroup is null)
                    {
                        contactGroup = new EntityContactGroup()
                        {
                            Name = findCell.ContactGroup,
                            IsEnabled = true
                        };
                        db.ContactGroups.Add(contactGroup);
                    }
                }

                // Example: number 1 "70012345" with code "591", a blank number 2, and number 3
                // "22" with code "abc" give the list "+591 70012345" and "+591 22". The blank
                // entry is dropped by the Where below, and the final value is joined with commas.
                List<string> phoneNumbers = new List<string>();
                phoneNumbers.Add(GetPhoneNumber(findCell.PhoneCode1, findCell.PhoneNumber1));
                phoneNumbers.Add(GetPhoneNumber(findCell.PhoneCode2, findCell.PhoneNumber2));
                phoneNumbers.Add(GetPhoneNumber(findCell.PhoneCode3, findCell.PhoneNumber3));
                phoneNumbers = phoneNumbers.Where(pn => !pn.CMIsNullOrEmpty()).ToList();

                // obtenemos si el contacto existe para actualizarlo o crearlo
                EntityContact? contact = await db.Contacts
                    .FirstOrDefaultAsync(c => c.Name == findCell.Name);
                // A match is by exact Name. An existing contact has its phones, Dni and group
                // replaced, while its Description, IsEnabled and IsBlacklist are kept.
                if (contact is not null)
                {
                    contact.PhoneNumbers = string.Join(",", phoneNumbers);
                    contact.Dni = findCell.Dni;
                    contact.ContactGroupId = contactGroup.ContactGroupId;
                    db.Contacts.Update(contact);
                    await db.SaveChangesAsync();
                    continue;
                }

                // creamos la entidad
                EntityContact entity = new EntityContact()
                {
                    Name = findCell.Name,
                    PhoneNumbers = string.Join(",", phoneNumbers),
                    Dni = findCell.Dni,
                    IsEnabled = true,
                    ContactGroupId = contactGroup.ContactGroupId
                };
                // A new contact is enabled, gets no Description, and stores Dni exactly as read
                // from the cell, without trimming.
                db.Contacts.Add(entity);
                // guardamos cada fila
                await db.SaveChangesAsync();
            }

            response.IsSuccess = true;
            response.Message = "Contactos importados exitosamente";
        }
        catch (Exception e)
        {
            response.Message = e.Message;
            response.Exception = e.ToString();
        }
        return response;
    }

    /// <summary>
    /// Returns an empty string when the number is blank, which lets Import drop that slot. A code
    /// that is blank, or not all digits once any "+" is removed, falls back to "+591". Example:
    /// code "+54" with number "111" gives "+54 111", and code "x1" with number "111" gives "+591
    /// 111". The number itself is not trimmed or digit-checked here.
    /// </summary>
    private string GetPhoneNumber(string phoneCode, string phoneNumber)
    {
        if (phoneNumber.CMIsNullOrEmpty())
        {
            return string.Empty;
        }

        if (phoneCode.CMIsNullOrEmpty() || !phoneCode.Replace("+", string.Empty).CMAllIsDigit())
        {
            phoneCode = "+591";
        }

        return "+" + phoneCode.Replace("+", string.Empty).CMTrim() + " " + phoneNumber;
    }


    /// <summary>
    /// Returns every contact of one group, newest first, with no paging and no group fields in the
    /// DTO. An unknown group id gives an empty list with IsSuccess set, not an error message.
    /// </summary>
    public async Task<ResponseApiWithListData<DTOContact.DTOListByContactGroup>> ListByContactGroup(
        VMContact.VMListByContactGroup model)
    {
        ResponseApiWithListData<DTOContact.DTOListByContactGroup> response =
            new ResponseApiWithListData<DTOContact.DTOListByContactGroup>();
        try
        {
            // recuperamos los contactos del grupo
            response.Data = await db.Contacts
                .AsNoTracking()
                .Where(c => c.ContactGroupId == model.ContactGroupId)
                .OrderByDescending(c => c.CreatedAtTicks)
                .Select(c => new DTOContact.DTOListByContactGroup()
                {
                    ContactId = c.ContactId,
                    Name = c.Name,
                    PhoneNumbers = c.PhoneNumbers,
                    Dni = c.Dni,
                    Description = c.Description,
                    IsEnabled = c.IsEnabled,
                    IsBlacklist = c.IsBlacklist,
                    CreatedAt = c.CreatedAt,
                    UpdatedAt = c.UpdatedAt
                })
                .ToListAsync();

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
}

/*
 * Manages contact groups in the AppDbContext: creating, updating, deleting and listing them, with
 * each operation returning a response object instead of throwing. Each write method first runs its
 * checks against the database. If a check fails, it returns early with a Spanish message and
 * IsSuccess left unset. It calls SaveChangesAsync only after every check passes. Update and Delete
 * refuse to touch the group flagged IsDefault, and List builds one filtered, sorted query that
 * serves both the page of results and the total count.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;
using PelviVia.app.shared.entities;
using static PelviVia.app.shared.VM.VMGeneric.VMSystem;
using static PelviVia.app.api.contactGroup.DTOContactGroup;
using static PelviVia.app.api.contactGroup.VMContactGroup;
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.extensions;
using System.Text;

namespace PelviVia.app.api.contactGroup
{
    public class ContactGroupService
    {
        /// <summary>
        /// Context injected with the service; every query and save in this class goes through it.
        /// </summary>
        private readonly AppDbContext db;
        public ContactGroupService(VMSystem system, AppDbContext db)
        {
            this.db = db;
        }

        public async Task<ResponseApi> Create(VMCreate model)
        {
            var response = new ResponseApi();
            try
            {
                // Verificar si el nombre ya existe
                var existingName = await db.ContactGroups.AnyAsync(c => c.Name == model.Name.CMTrim());
                // Compares stored names with the trimmed input, so a name that differs only by
                // surrounding spaces counts as a duplicate.
                if (existingName)
                {
                    response.Message = "Este grupo de contactos ya existe";
                    return response;
                }

                // The empty-name rejection runs only after the duplicate lookup has already
                // queried the database.
                if (model.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacío";
                    return response;
                }

                var contactGroup = new EntityContactGroup
                {
                    Name = model.Name.CMTrim(),
                    Description = model.Description.CMTrimNull(),
                    IsEnabled = true // Los grupos nuevos siempre están habilitados por defecto
                };

                // The new entity is written by the single SaveChangesAsync call; if that save
                // throws, the catch returns the error and nothing is reported as created.
                db.ContactGroups.Add(contactGroup);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Grupo de contactos creado exitosamente";
            }
            catch (Exception ex)
            {
                // IsSuccess is never set to true on this path, so callers see a failure carrying
                // the exception message and, in Exception, the full text including the stack
                // trace.
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        public async Task<ResponseApi> Update(VMUpdate model)
        {
            var response = new ResponseApi();
            try
            {
                // Verificar si el grupo existe
                var findContactGroup = await db.ContactGroups.FirstOrDefaultAsync(c => c.ContactGroupId == model.ContactGroupId);

                if (findContactGroup == null)
                {
                    response.Message = "Este grupo de contactos no existe";
                    return response;
                }

                // Verificar si es el grupo predeterminado
                if (findContactGroup.IsDefault)
                {
                    response.Message = "No se puede modificar el grupo de contactos predeterminado";
                    return response;
                }

                // Verificar si el nuevo nombre ya existe (excluyendo el grupo actual)
                var existingName = await db.ContactGroups.AnyAsync(c => c.Name == model.Name.CMTrim() && c.ContactGroupId != model.ContactGroupId);
                // Excluding the group's own id lets an update keep its current name; for example,
                // saving group 5 under its existing name finds no other match and passes.
                if (existingName)
                {
                    response.Message = "El nombre ya está en uso por otro grupo de contactos";
                    return response;
                }

                if (model.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacío";
                    return response;
                }

                // Every editable field is taken from the model, including IsEnabled and
                // IsBlacklist, so callers must send current values for fields they do not mean to
                // change.
                findContactGroup.Name = model.Name.CMTrim();
                findContactGroup.Description = model.Description.CMTrimNull();
                findContactGroup.IsEnabled = model.IsEnabled;
                findContactGroup.IsBlacklist = model.IsBlacklist;
                findContactGroup.ContactGroupId = model.ContactGroupId;


                // The entity is already tracked from FirstOrDefaultAsync, and Update marks it
                // modified before the single save.
                db.ContactGroups.Update(findContactGroup);
                await db.SaveChangesAsync();


                response.IsSuccess = true;
                response.Message = "Grupo de contactos actualizado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        public async Task<ResponseApi> Delete(VMDelete model)
        {
            var response = new ResponseApi();
            try
            {
                // Verificar si el grupo existe
                var findContactGroup = await db.ContactGroups.FirstOrDefaultAsync(c => c.ContactGroupId == model.ContactGroupId);

                if (findContactGroup == null)
                {
                    response.Message = "Este grupo de contactos no existe";
                    return response;
                }
              
                // Verificar si es el grupo predeterminado
                if (findContactGroup.IsDefault)
                {
                    response.Message = "No se puede eliminar el grupo de contactos predeterminado";
                    return response;
                }

                // Removal happens only after the existence and default checks, so the default
                // group can never be deleted through this method.
                db.ContactGroups.Remove(findContactGroup);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Grupo de contactos eliminado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }

        /// <summary>
        /// Produces an accent-free, lowercase form of the text; null, empty or whitespace-only
        /// input yields an empty string.
        /// </summary>
        private string NormalizeText(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return string.Empty;

            // FormD splits accented letters into a base letter plus combining marks, so 'Á'
            // becomes 'A' followed by a combining acute accent.
            var textoFormD = texto.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder();

            foreach (var c in textoFormD)
            {
                var unicodeCategory = System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c);
                // Dropping the non-spacing marks removes the accents, so 'Álvaro' ends as 'alvaro'
                // after recomposing to FormC and lowercasing invariantly.
                if (unicodeCategory != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString()
                    .Normalize(NormalizationForm.FormC)
                    .ToLowerInvariant();
        }
        public async Task<ResponseApiWithListData<DTOList>> List(VMList model)
        {
            var response = new ResponseApiWithListData<DTOList>();
            try
            {

                // Tracking is turned off because the rows are only projected into DTOs and never
                // saved.
                var query = db.ContactGroups.AsNoTracking();

                // Both the input and the columns are lowercased, so the match ignores case; a row
                // matches if the text appears anywhere in Name or in a non-null Description.
                if (!model.Filter.CMIsNullOrEmpty())
                {
                    var filter = (model.Filter.CMTrim().CMToLower()) ?? string.Empty;
                    query = query.Where(c =>
                        c.Name.ToLower().Contains(filter) ||
                        (c.Description != null && c.Description.ToLower().Contains(filter))
                    );
                }

                // Only SortOrder 1 sorts ascending. Every other value sorts descending.
                var isDescending = model.SortOrder != OrderType.Asc;

                // SortField is matched case-sensitively. Any other value, including null, falls
                // back to newest-first by CreatedAtTicks, and that fallback ignores SortOrder.
                query = model.SortField switch
                {
                    "Name" => isDescending ? query.OrderByDescending(c => c.Name) : query.OrderBy(c => c.Name),
                    "Description" => isDescending ? query.OrderByDescending(c => c.Description) : query.OrderBy(c => c.Description),
                    "IsEnabled" => isDescending ? query.OrderByDescending(c => c.IsEnabled) : query.OrderBy(c => c.IsEnabled),
                    "IsBlacklist" => isDescending ? query.OrderByDescending(c => c.IsBlacklist) : query.OrderBy(c => c.IsBlacklist),
                    "CreatedAt" => isDescending ? query.OrderByDescending(c => c.CreatedAt) : query.OrderBy(c => c.CreatedAt),
                    _ => query.OrderByDescending(c => c.CreatedAtTicks)
                };

                // Skip and Take page the sorted query on the database side; for example, Skip 20
                // and Take 10 return rows 21 to 30.
                var list = await query.Skip(model.Skip).Take(model.Take).Select(c => new DTOList()
                {
                    ContactGroupId = c.ContactGroupId,
                    Name = c.Name,
                    Description = c.Description,
                    IsDefault = c.IsDefault,
                    IsEnabled = c.IsEnabled,
                    IsBlacklist = c.IsBlacklist,
                    CreatedAt = c.CreatedAt,
                    UpdatedAt = c.UpdatedAt,
                }).ToListAsync();
                // The count runs on the filtered query without paging, so TotalRecords covers all
                // matching rows, while Total below counts only the rows on this page.
                response.TotalRecords = await query.CountAsync();

                response.Data = list;
                response.Total = list.Count;

                response.IsSuccess = true;
                response.Message = "Lista de grupos de contactos obtenida exitosamente";
                // DateResponse is set only on success, using server local time.
                response.DateResponse = DateTime.Now;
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

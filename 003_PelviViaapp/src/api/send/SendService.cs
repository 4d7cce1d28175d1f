/*
 * Manages bulk message "sends" in the database, including creating, editing, deleting, listing and
 * viewing them, plus a one-off direct message to one contact. Each send owns message rows, contact
 * rows and one history row per contact-message pair, created in state PENDING. All public methods
 * share the injected AppDbContext. Each method catches any exception and returns it in the
 * response with its message and full text, instead of throwing. Writes are staged on the context
 * and committed with a single SaveChangesAsync at the end of each method.
 */
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.database;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.send
{
    public class SendService
    {
        private readonly AppDbContext db;

        public SendService(VMSystem system, AppDbContext db)
        {
            this.db = db;
        }

        #region Create

        public async Task<ResponseApiWithData<Guid>> Create(VMSend.VMCreate model)
        {
            // Data starts as Guid.Empty, so every early return or caught exception yields an empty
            // id alongside the message.
            var response = new ResponseApiWithData<Guid>(Guid.Empty);

            try
            {
                // Validation happens before anything is staged, so a blank name leaves the context
                // untouched.
                if (model.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacío";
                    return response;
                }

                // One timestamp feeds both ScheduledSentAt and its tick column, so sorting by
                // ticks in List matches the stored date exactly.
                var now = DateTime.Now;

                var newSend = new EntitySend
                {
                    Name = model.Name.CMTrim(),
                    Description = model.Description.CMTrimNull(),
                    DelayedMessages = model.DelayedMessages,
                    ScheduledSentAt = now,
                    ScheduledSentAtTicks = now.Ticks,
                    SendStateId = EntitySendState_Id.PENDING
                };

                // Order numbers are assigned only to messages that are kept, so they stay
                // consecutive from 1 with no gaps for skipped entries.
                int messageOrder = 1;
                var savedMessages = new List<EntitySendMessage>();

                foreach (var m in model.Messages)
                {
                    // Non-text messages are always kept, for example for a gallery item with no
                    // caption, while text messages are kept only if non-empty. For input [text
                    // "hi", text "", a non-text item], two rows are saved with Order 1 and 2, and
                    // TotalMessages becomes 2.
                    if (m.MessageTypeId != EntityMessageType_Id.TEXT || !m.Message.CMIsNullOrEmpty())
                    {
                        // SendId is copied from newSend when this object is built, so the key must
                        // already hold its value at this point for the link to be correct.
                        var newMessage = new EntitySendMessage
                        {
                            SendId = newSend.SendId,
                            Order = messageOrder++,
                            Message = m.Message.CMTrimNull(),
                            MessageTypeId = m.MessageTypeId,
                            GalleryId = m.GalleryId
                        };

                        savedMessages.Add(newMessage);
                        newSend.TotalMessages++;
                    }
                }

                db.SendMessages.AddRange(savedMessages);

                // Contacts are not deduplicated: a ContactId listed twice gets two contact rows,
                // counts twice in TotalContacts and gets its own set of history rows.
                foreach (var c in model.Contacts)
                {
                    var newContact = new EntitySendContact
                    {
                        SendId = newSend.SendId,
                        ContactId = c.ContactId
                    };

                    db.SendContacts.Add(newContact);
                    newSend.TotalContacts++;

                    // Each contact gets one pending history row per kept message, so the number of
                    // history rows is contacts times messages. For example, 3 contacts and 2
                    // messages produce 6 rows. With no kept messages, contacts are still saved but
                    // no history is created.
                    foreach (var message in savedMessages)
                    {
                        var newHistory = new EntitySendHistory
                        {
                            SendId = newSend.SendId,
                            SendContactId = newContact.SendContactId,
                            SendMessageId = message.SendMessageId,
                            SendHistoryStateId = EntitySendHistoryState_Id.PENDING
                        };

                        db.SendHistories.Add(newHistory);
                    }
                }

                // The send is added after its children have been staged. Its totals are final only
                // after both loops finish, and all rows are committed together in the one save
                // below.
                db.Sends.Add(newSend);
                await db.SaveChangesAsync();

                response.Data = newSend.SendId;
                response.IsSuccess = true;
                response.Message = "Envío creado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        #endregion

        #region Update

        public async Task<ResponseApi> Update(VMSend.VMUpdate model)
        {
            var response = new ResponseApi();

            try
            {
                // The existence check comes before the name check, so an unknown id reports "does
                // not exist" even if the name is also blank.
                var findSend = await db.Sends.FirstOrDefaultAsync(c => c.SendId == model.SendId);

                if (findSend == null)
                {
                    response.Message = "Este envío no existe";
                    return response;
                }

                if (model.Name.CMIsNullOrEmpty())
                {
                    response.Message = "El nombre no puede estar vacío";
                    return response;
                }

                // Only the name, description, delay and UpdatedAt change. Messages, contacts,
                // history rows and counters are left as they are.
                findSend.Name = model.Name.CMTrim();
                findSend.Description = model.Description.CMTrimNull();
                findSend.DelayedMessages = model.DelayedMessages;
                findSend.UpdatedAt = DateTime.Now;

                // Update marks the tracked entity as modified before the save writes the changed
                // columns.
                db.Sends.Update(findSend);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Envío actualizado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        #endregion

        #region Delete

        public async Task<ResponseApi> Delete(VMSend.VMDelete model)
        {
            var response = new ResponseApi();

            try
            {
                var findSend = await db.Sends.FirstOrDefaultAsync(c => c.SendId == model.SendId);

                if (findSend == null)
                {
                    response.Message = "Este envío no existe";
                    return response;
                }

                // Contacts, messages and history rows are matched by their own SendId column, so
                // every child row of the send is loaded and removed in one pass.
                var findSendContacts = await db.SendContacts.Where(c => c.SendId == findSend.SendId).ToListAsync();
                db.SendContacts.RemoveRange(findSendContacts);

                var findSendMessages = await db.SendMessages.Where(c => c.SendId == findSend.SendId).ToListAsync();
                db.SendMessages.RemoveRange(findSendMessages);

                var findSendHistories = await db.SendHistories.Where(c => c.SendId == findSend.SendId).ToListAsync();
                db.SendHistories.RemoveRange(findSendHistories);

                // The send and all its child removals are committed in one SaveChangesAsync call.
                db.Sends.Remove(findSend);
                await db.SaveChangesAsync();

                response.IsSuccess = true;
                response.Message = "Envío eliminado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        #endregion

        #region List

        public async Task<ResponseApiWithListData<DTOSend.DTOList>> List(VMSend.VMList model)
        {
            var response = new ResponseApiWithListData<DTOSend.DTOList>();
            try
            {
                // The inner join drops any send whose SendStateId has no matching state row, so
                // those sends are neither listed nor counted.
                var query = from send in db.Sends.AsNoTracking()
                            join sendState in db.SendStates.AsNoTracking()
                                on send.SendStateId equals sendState.SendStateId
                            select new
                            {
                                Send = send,
                                SendState = sendState
                            };

                if (!model.Filter.CMIsNullOrEmpty())
                {
                    // The filter is trimmed and lowercased, then compared against lowercased
                    // columns, which makes the match a case-insensitive substring search. For
                    // example, "  PEND " becomes "pend" and matches a state named "Pending".
                    var filter = model.Filter.CMTrim().CMToLower() ?? string.Empty;

                    // Description is null-checked before ToLower, so sends without a description
                    // can still match on name or state.
                    query = query.Where(c =>
                        c.Send.Name.ToLower().Contains(filter) ||
                        (c.Send.Description != null && c.Send.Description.ToLower().Contains(filter)) ||
                        c.SendState.Name.ToLower().Contains(filter));
                }

                // SORT ORDER
                bool isAsc = model.SortOrder == OrderType.Asc;

                // Field names are matched exactly and are case-sensitive. A null or unknown field
                // falls to the default, which sorts newest-created first whatever SortOrder says.
                switch (model.SortField)
                {
                    case "Name":
                        query = isAsc
                            ? query.OrderBy(c => c.Send.Name)
                            : query.OrderByDescending(c => c.Send.Name);
                        break;

                    case "Description":
                        query = isAsc
                            ? query.OrderBy(c => c.Send.Description)
                            : query.OrderByDescending(c => c.Send.Description);
                        break;

                    case "TotalMessages":
                        query = isAsc
                            ? query.OrderBy(c => c.Send.TotalMessages)
                            : query.OrderByDescending(c => c.Send.TotalMessages);
                        break;

                    case "SentMessages":
                        query = isAsc
                            ? query.OrderBy(c => c.Send.SentMessages)
                            : query.OrderByDescending(c => c.Send.SentMessages);
                        break;

                    // Date columns sort by their tick counterparts, which grow with time, so
                    // ascending order means oldest first.
                    case "ScheduledSentAt":
                        query = isAsc
                            ? query.OrderBy(c => c.Send.ScheduledSentAtTicks)
                            : query.OrderByDescending(c => c.Send.ScheduledSentAtTicks);
                        break;

                    case "CreatedAt":
                        query = isAsc
                            ? query.OrderBy(c => c.Send.CreatedAtTicks)
                            : query.OrderByDescending(c => c.Send.CreatedAtTicks);
                        break;

                    default:
                        query = query.OrderByDescending(c => c.Send.CreatedAtTicks);
                        break;
                }


                // Paging is applied after filtering and sorting, so Skip and Take select a slice
                // of the ordered result.
                var list = await query
                    .Skip(model.Skip)
                    .Take(model.Take)
                    .Select(c => new DTOSend.DTOList
                    {
                        SendId = c.Send.SendId,
                        Name = c.Send.Name,
                        Description = c.Send.Description,
                        TotalMessages = c.Send.TotalMessages,
                        SentMessages = c.Send.SentMessages,
                        FailedMessages = c.Send.FailedMessages,
                        DelayedMessages = c.Send.DelayedMessages,
                        ScheduledSentAt = c.Send.ScheduledSentAt,

                        TotalContacts = c.Send.TotalContacts,
                        Tried = c.Send.Tried,

                        SendStateId = c.Send.SendStateId,
                        SendStateName = c.SendState.Name,
                        SendStateColor = c.SendState.Color,

                        CreatedAt = c.Send.CreatedAt,
                        UpdatedAt = c.Send.UpdatedAt
                    })
                    .ToListAsync();

                response.Data = list;
                response.Total = list.Count;
                // TotalRecords counts the filtered query without paging, while Total is the size
                // of the returned page. With 45 matches, Skip 40 and Take 10, Total is 5 and
                // TotalRecords is 45.
                response.TotalRecords = await query.CountAsync();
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

        #endregion

        public async Task<ResponseApiWithData<Guid>> SendMessage(VMSend.VMSendMessage model)
        {
            var response = new ResponseApiWithData<Guid>(Guid.Empty);

            try
            {
                // Only the text is validated here; ContactId is used as given.
                if (model.Message.CMIsNullOrEmpty())
                {
                    response.Message = "El mensaje no puede estar vacío";
                    return response;
                }

                var now = DateTime.Now;

                // The name embeds the creation time as day/month/year and 24-hour
                // hour:minute:second. The counters are set directly to 1 because exactly one
                // message and one contact are created below.
                var newSend = new EntitySend
                {
                    Name = $"Envio directo - {now:dd/MM/yyyy HH:mm:ss}",
                    DelayedMessages = 1,
                    ScheduledSentAt = now,
                    ScheduledSentAtTicks = now.Ticks,
                    SendStateId = EntitySendState_Id.PENDING,
                    TotalMessages = 1,
                    TotalContacts = 1
                };

                // The send is staged first here, but its SendId is still copied into the child
                // rows as it stands when each object is built.
                db.Sends.Add(newSend);

                var newMessage = new EntitySendMessage
                {
                    SendId = newSend.SendId,
                    Order = 1,
                    Message = model.Message.CMTrim(),
                    MessageTypeId = EntityMessageType_Id.TEXT
                };

                db.SendMessages.Add(newMessage);

                var newContact = new EntitySendContact
                {
                    SendId = newSend.SendId,
                    ContactId = model.ContactId
                };

                db.SendContacts.Add(newContact);

                // A single pending history row links the one contact to the one message. This
                // method stores rows only; it does not deliver anything itself.
                var newHistory = new EntitySendHistory
                {
                    SendId = newSend.SendId,
                    SendContactId = newContact.SendContactId,
                    SendMessageId = newMessage.SendMessageId,
                    SendHistoryStateId = EntitySendHistoryState_Id.PENDING
                };

                db.SendHistories.Add(newHistory);

                // All four rows are committed together in one save.
                await db.SaveChangesAsync();

                response.Data = newSend.SendId;
                response.IsSuccess = true;
                response.Message = "Mensaje enviado exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }

            return response;
        }

        public async Task<ResponseApiWithData<DTOSend.DTOList>> Detail(VMSend.VMDetail model)
        {
            // Data starts as an empty DTO rather than null, so the caller gets an empty object
            // when the send is not found or an exception occurs.
            var response = new ResponseApiWithData<DTOSend.DTOList>(new DTOSend.DTOList());

            try
            {
                // SendState is included because the DTO needs the state's name and color, and
                // AsNoTracking is used because nothing is modified.
                var findSend = await db.Sends
                    .AsNoTracking()
                    .Include(c => c.SendState)
                    .FirstOrDefaultAsync(c => c.SendId == model.SendId);

                if (findSend == null)
                {
                    response.Message = "Este envío no existe";
                    return response;
                }

                // These are the same fields List projects, so the list and detail views use one
                // DTO shape.
                response.Data = new DTOSend.DTOList
                {
                    SendId = findSend.SendId,
                    Name = findSend.Name,
                    Description = findSend.Description,

                    TotalMessages = findSend.TotalMessages,
                    SentMessages = findSend.SentMessages,
                    FailedMessages = findSend.FailedMessages,
                    DelayedMessages = findSend.DelayedMessages,
                    ScheduledSentAt = findSend.ScheduledSentAt,

                    TotalContacts = findSend.TotalContacts,
                    Tried = findSend.Tried,

                    SendStateId = findSend.SendStateId,
                    SendStateName = findSend.SendState.Name,
                    SendStateColor = findSend.SendState.Color,

                    CreatedAt = findSend.CreatedAt,
                    UpdatedAt = findSend.UpdatedAt
                };

                response.IsSuccess = true;
                response.Message = "Detalle del envío obtenido exitosamente";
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

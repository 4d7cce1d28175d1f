/*
 * Tracks delivery of individual send-history rows and the state of their parent Send. Send runs
 * when a message is handed off: it finds the row by SendHistoryId, cancels it once Attempt has
 * reached five, and otherwise stores the WhatsApp message id, increments Attempt and marks the row
 * INPROCESS. Update runs with a receipt for a WhatsApp message id. It marks that row SUCCESS,
 * counts it once in the parent's SentMessages, and recomputes the parent's state from all of its
 * rows. Each method saves with one SaveChangesAsync per path and reports failures through the
 * response.
 */
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

using PelviVia.app.shared.DTO;
using Microsoft.EntityFrameworkCore;
using System;

using static PelviVia.app.shared.services.SystemService;


namespace PelviVia.app.baileys.message;
public class MessageService
{
    private readonly AppDbContext db;

    public MessageService(VMSystem system , AppDbContext db)
    {
        this.db = db;
    }

    public async Task<ResponseApi> Send(VMMessage.VMSend model)
    {
        var response = new ResponseApi();
        try
        {
            EntitySendHistory findSendHistory = db.SendHistories.FirstOrDefault(x => x.SendHistoryId == model.SendHistoryId);
            if (findSendHistory == null)
            {
                response.Message = "No se encontró el historial de envío";
                return response;
            }

            // Attempt is checked before it is incremented, so a row passes this method five times
            // at most. For example, at Attempt 4 it goes to 5, and the next call marks it
            // CANCELLED and returns a failure.
            if (findSendHistory.Attempt >= 5)
            {
                findSendHistory.SendHistoryStateId = EntitySendHistoryState_Id.CANCELLED;
                db.SendHistories.Update(findSendHistory);
                await db.SaveChangesAsync();

                response.Message = "El mensaje ha superado el número máximo de intentos";
                return response;
            }

            // The WhatsApp message id stored here is the key Update later uses to find this row.
            findSendHistory.WhatsappMessageId = model.WhatsappMessageId;
            findSendHistory.Attempt += 1;
            findSendHistory.SendHistoryStateId = EntitySendHistoryState_Id.INPROCESS;
            db.SendHistories.Update(findSendHistory);
            await db.SaveChangesAsync();

            response.IsSuccess = true;
            response.Message = "Mensaje enviado correctamente";
        }
        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }

    public async Task<ResponseApi> Update(VMMessage.VMUpdate model)
    {
        var response = new ResponseApi();
        try
        {
            // The row is found by the WhatsappMessageId that Send recorded, not by SendHistoryId.
            EntitySendHistory findSendHistory = await db.SendHistories.FirstOrDefaultAsync(x => x.WhatsappMessageId == model.WhatsappMessageId);
            if (findSendHistory == null)
            {
                response.Message = "No se encontró el historial de envío";
                return response;
            }

            EntitySend findSend = await db.Sends.FirstOrDefaultAsync(x => x.SendId == findSendHistory.SendId);
            if (findSend == null)
            {
                response.Message = "No se encontró el estado de envío";
                return response;
            }

            // The old state is read before the state is overwritten below, so the count step can
            // tell a first confirmation from a repeated one.
            bool wasConfirmed = findSendHistory.SendHistoryStateId == EntitySendHistoryState_Id.SUCCESS;
            DateTime now = DateTime.Now;
            findSendHistory.IsSent = true;
            findSendHistory.SentAt = now;
            // SentAtTicks holds the same local time as SentAt, stored as ticks.
            findSendHistory.SentAtTicks = now.Ticks;
            findSendHistory.SendHistoryStateId = EntitySendHistoryState_Id.SUCCESS;
            db.SendHistories.Update(findSendHistory);

            // A row is counted once, the first time it is confirmed; later receipts add nothing.
            if (!wasConfirmed) findSend.SentMessages += 1;
            // These AnyAsync queries read the states already saved in the database, not the
            // SUCCESS set above but not yet saved. Any row of this Send stored as ERROR makes the
            // whole Send ERROR.
            bool hasError = await db.SendHistories.AnyAsync(sh => sh.SendId == findSend.SendId && sh.SendHistoryStateId == EntitySendHistoryState_Id.ERROR);
            if (hasError)
            {
                findSend.SendStateId = EntitySendState_Id.ERROR;
            }
            else
            {
                bool hasPending = await db.SendHistories.AnyAsync(sh => sh.SendId == findSend.SendId && sh.SendHistoryStateId == EntitySendHistoryState_Id.PENDING);

                // With no error rows, any PENDING row keeps the Send PENDING, and otherwise it
                // becomes SUCCESS. For example, rows SUCCESS, INPROCESS, PENDING give PENDING,
                // while rows SUCCESS and INPROCESS give SUCCESS.
                findSend.SendStateId = hasPending
                    ? EntitySendState_Id.PENDING
                    : EntitySendState_Id.SUCCESS;
            }

            db.Sends.Update(findSend);

            // One save commits the row update and the parent Send together.
            await db.SaveChangesAsync();

            response.IsSuccess = true;
            response.Message = "Mensaje enviado correctamente";
        }
        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }
}

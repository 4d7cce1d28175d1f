/*
 * Sets up the app at startup and then runs it in the background. It creates the attachment
 * folders, opens a log file named by start time, builds the API and bridge routers, seeds the
 * lookup tables, and starts two loops. One loop reads API requests from a channel, gives each to
 * ApiRouter with its own database context, and writes the response back. The other polls the
 * database every second for pending sends, passes each pending message to BaileysRouter, and then
 * works out each send's overall state. The shared state is the long-lived dbMessages context used
 * by the polling loop and the synchronized log writer that every part writes to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PelviVia.app.api;
using PelviVia.app.baileys;
using PelviVia.app.baileys.VMBaileys;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.database;
using PelviVia.app.shared.entities;

namespace PelviVia.app.shared.services;

public class SystemService
{
    /// <summary>
    /// Each path sits under BaseDirectory\Attachments and is computed once, when the type is first
    /// initialized.
    /// </summary>
    public static readonly string frontendPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Frontend");
    public static readonly string databasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Database");
    public static readonly string baileysPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Baileys");
    public static readonly string webviewPathX86 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Webview", "x86");
    public static readonly string webviewPathX64 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Webview", "x64");
    public static readonly string logsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Logs");
    public static readonly string assetsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Assets");
    public static readonly string galleryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Attachments", "Gallery");
    public readonly ApiRouter apiRouter;
    public readonly BaileysRouter baileysRouter;
    /// <summary>
    /// One context kept for the whole life of the service and cleared at the start of each polling
    /// pass. EF Core contexts are not thread-safe, which is why StartChannel builds a new context
    /// for each request instead of using this one.
    /// </summary>
    private readonly AppDbContext dbMessages = new();
    public readonly shared.DTO.DTOGeneric.DTOChannels channels;
    public readonly GenericService genericService = new();
    /// <summary>
    /// Nullable so CloseLog can drop the writer. After that, PrintLog becomes a no-op.
    /// </summary>
    private TextWriter? logWriter;


    public SystemService(VM.VMGeneric.VMSystem system)
    {
        // Must run before the StreamWriter below, because that writer needs logsPath to exist.
        // LoadDirectories ignores its own errors, so if the folder could not be made, the
        // constructor throws here instead.
        LoadDirectories();
        // Gives one log file per start, with one-second resolution. The writer opens in append
        // mode, so two starts within the same second share one file.
        var timestampExecute = DateTime.Now.ToString("dd_MM_yyyy_HH_mm_ss");
        logWriter = TextWriter.Synchronized(new StreamWriter(Path.Combine(logsPath, $"{timestampExecute}.log"), true) { AutoFlush = true });
        apiRouter = new ApiRouter(system);
        channels = system.channels;
        baileysRouter = new BaileysRouter(system, this);
        // Called from the constructor, so building the service blocks until the schema exists and
        // the defaults are saved.
        Start();
    }


    public void Start()
    {
        using var dbx = new AppDbContext();
        // EnsureCreated creates the database and schema only when they are absent. It does not
        // apply migrations to an existing database.
        dbx.Database.EnsureCreated();
        // Waited for on a pool thread, so dbx is disposed only after the defaults are saved.
        Task.Run(() => LoadDefaultData(dbx)).Wait();
        baileysRouter.Start();
        // Fire-and-forget. The returned task is never awaited, so errors are visible only through
        // the method's own logging.
        Task.Run(StartExecuteMessages);
        Task.Run(StartChannel);
    }

    private async Task StartChannel()
    {
        try
        {
            // ReadAllAsync ends once the request writer is completed in Close. Each request runs
            // on its own task, so requests are handled concurrently and responses may be written
            // in a different order from the requests.
            await foreach (var message in channels.channelApiRequest.Reader.ReadAllAsync())
            {
                // The outer catch only sees errors from reading the channel. An exception inside
                // this task ends that task without writing a response for its request.
                _ = Task.Run(async () =>
                {
                    using var newDb = new AppDbContext();
                    var response = await apiRouter.ProcessRequestAsync(message, newDb);
                    await channels.channelApiResponse.Writer.WriteAsync(response);
                });
            }
        }
        catch (Exception ex)
        {
            PrintLog($"Error StartChannel: {ex}");
        }
    }

    /// <summary>
    /// Each group of defaults is saved before the next one starts. Any exception is logged,
    /// leaving the groups saved so far in place.
    /// </summary>
    private async Task LoadDefaultData(AppDbContext db)
    {
        try
        {
            var messageTypes = new List<EntityMessageType>
        {
            new() { MessageTypeId = EntityMessageType_Id.TEXT, Name = "Texto" },
            new() { MessageTypeId = EntityMessageType_Id.IMAGE, Name = "Imagen" },
            new() { MessageTypeId = EntityMessageType_Id.VIDEO, Name = "Video" },
            new() { MessageTypeId = EntityMessageType_Id.AUDIO, Name = "Audio" },
            new() { MessageTypeId = EntityMessageType_Id.DOCUMENT, Name = "Documento" },
            new() { MessageTypeId = EntityMessageType_Id.LOCATION, Name = "Ubicación" },
            new() { MessageTypeId = EntityMessageType_Id.CONTACT, Name = "Contacto" }
        };

            // Message types are only inserted when their id is missing. Unlike the states below,
            // existing rows keep their current names.
            foreach (var messageType in messageTypes)
            {
                if (!db.MessageTypes.Any(mt => mt.MessageTypeId == messageType.MessageTypeId))
                {
                    db.MessageTypes.Add(messageType);
                }
            }

            await db.SaveChangesAsync();

            var sendStates = new List<EntitySendState>
        {
            new() { SendStateId = EntitySendState_Id.PENDING, Name = "Pendiente", Color = "primary" },
            new() { SendStateId = EntitySendState_Id.INPROCESS, Name = "En Proceso", Color = "info" },
            new() { SendStateId = EntitySendState_Id.SUCCESS, Name = "Enviado", Color = "success" },
            new() { SendStateId = EntitySendState_Id.ERROR, Name = "Fallido", Color = "danger" },
            new() { SendStateId = EntitySendState_Id.CANCELLED, Name = "Cancelado", Color = "warn" }
        };

            foreach (var sendState in sendStates)
            {
                // Send states are matched by SendStateId. Existing rows get their Name and Color
                // overwritten, so these lists decide the labels shown.
                var findSendState = db.SendStates.FirstOrDefault(ss => ss.SendStateId == sendState.SendStateId);

                if (findSendState == null)
                {
                    db.SendStates.Add(sendState);
                }
                else
                {
                    findSendState.Name = sendState.Name;
                    findSendState.Color = sendState.Color;
                }
            }

            await db.SaveChangesAsync();

            var sendHistoryStates = new List<EntitySendHistoryState>
        {
            new() { SendHistoryStateId = EntitySendHistoryState_Id.PENDING, Name = "Pendiente", Color = "primary" },
            new() { SendHistoryStateId = EntitySendHistoryState_Id.INPROCESS, Name = "En Proceso", Color = "info" },
            new() { SendHistoryStateId = EntitySendHistoryState_Id.SUCCESS, Name = "Enviado", Color = "success" },
            new() { SendHistoryStateId = EntitySendHistoryState_Id.ERROR, Name = "Fallido", Color = "danger" },
            new() { SendHistoryStateId = EntitySendHistoryState_Id.CANCELLED, Name = "Cancelado", Color = "warn" }
        };

            // Same match-or-insert as the send states: rows are matched by SendHistoryStateId, and
            // Name and Color are overwritten on existing rows.
            foreach (var sendHistoryState in sendHistoryStates)
            {
                var findSendHistoryState = db.SendHistoryStates.FirstOrDefault(shs => shs.SendHistoryStateId == sendHistoryState.SendHistoryStateId);

                if (findSendHistoryState == null)
                {
                    db.SendHistoryStates.Add(sendHistoryState);
                }
                else
                {
                    findSendHistoryState.Name = sendHistoryState.Name;
                    findSendHistoryState.Color = sendHistoryState.Color;
                }
            }

            await db.SaveChangesAsync();

            // Added only when no group has IsDefault set. An existing default group keeps its name
            // and IsEnabled value.
            if (!db.ContactGroups.Any(cg => cg.IsDefault == true))
            {
                db.ContactGroups.Add(new EntityContactGroup
                {
                    Name = "Sin grupo",
                    IsEnabled = true,
                    IsDefault = true
                });
                await db.SaveChangesAsync();
            }

        }
        catch (Exception ex)
        {
            PrintLog($"Error LoadDefaultData: {ex}");
        }
    }

    private void LoadDirectories()
    {
        // Failures are swallowed here. The log file is not open yet at this point, so nothing
        // could be recorded anyway.
        try
        {
            var directories = new List<string>
        {
            databasePath,
            baileysPath,
            frontendPath,
            logsPath,
            assetsPath,
            galleryPath
        };

            foreach (var directory in directories)
            {
                // These paths are already rooted under BaseDirectory. CreateDirectory also creates
                // any missing parent folders. The Webview folders are not in this list.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    public void PrintLog(string message)
    {
        try
        {
            var logMessage = $"{DateTime.Now:dd/MM/yyyy HH:mm:ss}: {message}";
            // The writer is synchronized, so calls from several pool threads write whole lines
            // without interleaving. AutoFlush puts each line on disk straight away.
            logWriter?.WriteLine(logMessage);
        }
        catch (Exception)
        {
        }
    }

    public void CloseLog()
    {
        // Messages logged after this call are silently dropped, because PrintLog checks logWriter
        // for null.
        logWriter?.Dispose();
        logWriter = null;
    }

    private async Task StartExecuteMessages()
    {
        try
        {
            // ExecuteMessages catches its own exceptions, so a failed pass does not stop this
            // loop. Thread.Sleep holds the pool thread during the one-second pause between passes.
            while (true)
            {
                await ExecuteMessages();
                Thread.Sleep(1000);
            }
        }
        catch (Exception ex)
        {
            PrintLog($"Error StartExecuteMessages: {ex}");
        }
    }

    private async Task ExecuteMessages()
    {
        try
        {
            // Each pass starts from fresh rows: the bridge's replies change sends and histories
            // through other contexts.
            dbMessages.ChangeTracker.Clear();
            // INPROCESS sends are picked up again as well as PENDING ones. A send stays INPROCESS
            // while any of its histories is INPROCESS, and each pass re-reads it to recompute its
            // state.
            var sendPendings = await dbMessages.Sends.Where(c => c.SendStateId == EntitySendState_Id.PENDING || c.SendStateId == EntitySendState_Id.INPROCESS).ToListAsync();
            foreach (var findSend in sendPendings)
            {
                // Marked INPROCESS and saved before any message goes out, so the state shows the
                // batch is being worked on. findSend stays tracked, so each save writes only the
                // state it changed, never the SentMessages that the bridge's replies count.
                findSend.SendStateId = EntitySendState_Id.INPROCESS;
                await dbMessages.SaveChangesAsync();
                // Loaded once per send, untracked, and projected to just the contact id and phone
                // numbers.
                var sendContacts = await dbMessages.SendContacts.AsNoTracking().Where(c => c.SendId == findSend.SendId).Select(c => new { c.SendContactId, c.Contact.PhoneNumbers }).ToListAsync();
                foreach (var sendContact in sendContacts)
                {
                    // Only PENDING histories are read, ordered by SendMessage.Order, so each
                    // contact gets its messages in order. Include loads the SendMessage that
                    // supplies the text, type and gallery id.
                    var sendHistories = await dbMessages.SendHistories.Include(sh => sh.SendMessage).Where(sh => sh.SendId == findSend.SendId && sh.SendContactId == sendContact.SendContactId && sh.SendHistoryStateId == EntitySendHistoryState_Id.PENDING).OrderBy(sh => sh.SendMessage.Order).ToListAsync();
                    foreach (var sendHistory in sendHistories)
                    {
                        var sendDate = DateTime.Now;
                        var message = new VMSendMessage
                        {
                            SendHistoryId = sendHistory.SendHistoryId,
                            PhoneNumbers = sendContact.PhoneNumbers,
                            Message = sendHistory.SendMessage.Message,
                            MessageTypeId = sendHistory.SendMessage.MessageTypeId,
                            DelayedMessages = findSend.DelayedMessages
                        };

                        // Any non-text type needs a gallery file. If the file is missing, that one
                        // history is marked ERROR and skipped, and the contact's remaining
                        // messages still go out.
                        if (sendHistory.SendMessage.MessageTypeId != EntityMessageType_Id.TEXT)
                        {
                            var file = await dbMessages.Galleries.FirstOrDefaultAsync(g => g.GalleryId == sendHistory.SendMessage.GalleryId);
                            if (file == null)
                            {
                                sendHistory.SendHistoryStateId = EntitySendHistoryState_Id.ERROR;
                                dbMessages.SendHistories.Update(sendHistory);
                                await dbMessages.SaveChangesAsync();
                                continue;
                            }

                            message.FilePath = file.FilePath;
                        }

                        // This loop does not change the history's state after handing it over. The
                        // state checks below read whatever state other contexts have written
                        // since.
                        await baileysRouter.SendMessageAsync(message);
                        // Waits DelayedMessages seconds after each message, including the last
                        // one. For example, a value of 5 blocks this thread for 5000 ms.
                        Thread.Sleep(findSend.DelayedMessages * 1000);
                    }
                }

                // The send's state is chosen by priority: INPROCESS, then PENDING, then ERROR,
                // then CANCELLED, otherwise SUCCESS. For example, three SUCCESS histories and one
                // ERROR give ERROR. A send with no histories at all ends as SUCCESS.
                var anyInProcess = await dbMessages.SendHistories.AnyAsync(sh => sh.SendId == findSend.SendId && sh.SendHistoryStateId == EntitySendHistoryState_Id.INPROCESS);
                if (anyInProcess)
                {
                    findSend.SendStateId = EntitySendState_Id.INPROCESS;
                    await dbMessages.SaveChangesAsync();
                    continue;
                }
                else
                {
                    var anyPending = await dbMessages.SendHistories.AnyAsync(sh => sh.SendId == findSend.SendId && sh.SendHistoryStateId == EntitySendHistoryState_Id.PENDING);
                    if (anyPending)
                    {
                        // Setting the send back to PENDING means a later pass selects it again and
                        // retries its PENDING histories.
                        findSend.SendStateId = EntitySendState_Id.PENDING;
                        await dbMessages.SaveChangesAsync();
                        continue;
                    }

                    var anyError = await dbMessages.SendHistories.AnyAsync(sh => sh.SendId == findSend.SendId && sh.SendHistoryStateId == EntitySendHistoryState_Id.ERROR);
                    if (anyError)
                    {
                        findSend.SendStateId = EntitySendState_Id.ERROR;
                        await dbMessages.SaveChangesAsync();
                        continue;
                    }

                    var anyCancelled = await dbMessages.SendHistories.AnyAsync(sh => sh.SendId == findSend.SendId && sh.SendHistoryStateId == EntitySendHistoryState_Id.CANCELLED);
                    if (anyCancelled)
                    {
                        findSend.SendStateId = EntitySendState_Id.CANCELLED;
                        await dbMessages.SaveChangesAsync();
                        continue;
                    }

                    findSend.SendStateId = EntitySendState_Id.SUCCESS;
                    await dbMessages.SaveChangesAsync();
                }
            }
        }
        catch (Exception ex)
        {
            PrintLog($"Error ExecuteMessages: {ex}");
        }
    }

    public void Close()
    {
        try
        {
            // All steps share one try, so an exception in any step skips the steps after it.
            // Completing the request writer is what lets StartChannel's await foreach finish.
            dbMessages.Dispose();
            CloseLog();
            baileysRouter.Stop();
            channels.channelApiRequest.Writer.Complete();
            channels.channelApiResponse.Writer.Complete();
            channels.channelBaileysResponse.Writer.Complete();
        }
        catch (Exception)
        {
        }
    }
}

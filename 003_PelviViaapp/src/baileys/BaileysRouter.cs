using System.Diagnostics;
using System.Text.Json;
using PelviVia.app.baileys.connection;
using PelviVia.app.baileys.message;
using PelviVia.app.baileys.VMBaileys;
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOBaileys;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.services;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.baileys;

/// <summary>
/// Runs the WhatsApp bridge (node index.js in SystemService.baileysPath) and speaks to it by JSON
/// lines: each line it prints is one DTORequest, handled by the controller of its Api; each message
/// to send is written to its stdin. Replies marked SendToWeb go to channelBaileysResponse.
/// </summary>
public class BaileysRouter
{
    private readonly Dictionary<string, Func<AppDbContext, ICMBaileysBaseController>> controllers;
    private readonly VMSystem system;
    private readonly SystemService systemService;
    // Lines are handled one at a time and in order, so a message's Update never overtakes its Send.
    private readonly SemaphoreSlim lineLock = new(1, 1);
    private Process? bridge;

    public BaileysRouter(VMSystem system, SystemService systemService)
    {
        this.system = system;
        this.systemService = systemService;
        // Keys must stay lowercase to match the lowercased request.Api.
        controllers = new Dictionary<string, Func<AppDbContext, ICMBaileysBaseController>>
        {
            { "connection", db => new ConnectionController(system, db) },
            { "message", db => new MessageController(system, db) },
        };
    }

    public void Start()
    {
        try
        {
            bridge = Process.Start(new ProcessStartInfo("node", "index.js")
            {
                WorkingDirectory = SystemService.baileysPath,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            _ = Task.Run(ReadBridge);
        }
        catch (Exception ex)
        {
            systemService.PrintLog($"Error BaileysRouter.Start: {ex}");
        }
    }

    private async Task ReadBridge()
    {
        try
        {
            string? line;
            while ((line = await bridge!.StandardOutput.ReadLineAsync()) != null)
            {
                await ProcessLineAsync(line);
            }
            systemService.PrintLog("BaileysRouter: the bridge has ended");
        }
        catch (Exception ex)
        {
            systemService.PrintLog($"Error BaileysRouter.ReadBridge: {ex}");
        }
    }

    /// <summary>
    /// Handles one line as the bridge prints it. A line that is not a request is logged and
    /// skipped.
    /// </summary>
    public async Task ProcessLineAsync(string line)
    {
        await lineLock.WaitAsync();
        try
        {
            DTORequest request = line.ConvertToObject<DTORequest>();
            if (!controllers.TryGetValue(request.Api.ToLower(), out var controllerFactoryFunc))
            {
                systemService.PrintLog($"BaileysRouter: API not found: {line}");
                return;
            }
            using var db = new AppDbContext();
            DTOResponse response = await controllerFactoryFunc(db).HandleAsync(request);
            if (response.SendToWeb)
            {
                await system.channels.channelBaileysResponse.Writer.WriteAsync(response);
            }
        }
        catch (Exception ex)
        {
            systemService.PrintLog($"Error BaileysRouter.ProcessLine: {ex}");
        }
        finally
        {
            lineLock.Release();
        }
    }

    public async Task SendMessageAsync(VMSendMessage message)
    {
        try
        {
            await bridge!.StandardInput.WriteLineAsync(JsonSerializer.Serialize(message));
            await bridge.StandardInput.FlushAsync();
        }
        catch (Exception ex)
        {
            systemService.PrintLog($"Error BaileysRouter.SendMessage: {ex}");
        }
    }

    public void Stop()
    {
        try
        {
            if (bridge != null && !bridge.HasExited)
            {
                bridge.Kill(true);
            }
        }
        catch (Exception ex)
        {
            systemService.PrintLog($"Error BaileysRouter.Stop: {ex}");
        }
    }
}

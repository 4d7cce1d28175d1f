/*
 * Routes SendHistory requests to SendHistoryService through the same lowercase-name table, with
 * List as its single entry. Any other method name gets a "Method not allowed" reply that echoes
 * the request's identifiers.
 */
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.database;
using PelviVia.app.shared.extensions;

namespace PelviVia.app.api.sendHistory;

public class SendHistoryController : ICMApiBaseController
{
    public string controllerName => "SendHistory";

    private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;

    private readonly SendHistoryService thisService;

    public SendHistoryController(VMSystem system, AppDbContext db)
    {
        thisService = new SendHistoryService(system, db);

        methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>
        {
            { "list", List }
        };
    }

    public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
    {
        // Only "list", in any letter case such as "List" or "LIST", reaches the service.
        if (methods.ContainsKey(request.Method.ToLower()))
        {
            return await methods[request.Method.ToLower()].Invoke(request);
        }
        else
        {
            return new DTOApiResponse
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { Message = "Method not allowed" },
            };
        }

    }

    #region CRUD
    public async Task<DTOApiResponse> List(DTOApiRequest request)
    {
        // The Body becomes a VMSendHistory.VMList, whose date bounds go to the service unchanged.
        VMSendHistory.VMList model = request.Body.ConvertToObject<VMSendHistory.VMList>();
        var response = await thisService.List(model);
        return new DTOApiResponse(request, response);
    }
    #endregion
}

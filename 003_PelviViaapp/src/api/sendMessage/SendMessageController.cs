/*
 * Routes SendMessage API calls by method name to one of four handlers, each of which turns the
 * request body into its matching view model, passes it to SendMessageService and wraps the service
 * result in a DTOApiResponse built from the original request. The controller holds the only
 * reference to its service instance, which is created with the system and database context
 * supplied to the constructor.
 */
using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.sendMessage;

public class SendMessageController : ICMApiBaseController
{
    public string controllerName => "SendMessage";

    /// <summary>
    /// Keys are stored in lower case, and HandleAsync lower-cases the incoming method name before
    /// looking it up, so "List", "LIST" and "list" all reach the same handler.
    /// </summary>
    private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;

    private readonly SendMessageService thisService;

    #region builder
    public SendMessageController(VMSystem system, AppDbContext db)
    {
        thisService = new SendMessageService(system, db);
        // Built per controller instance so each delegate is bound to this instance and therefore
        // to the service created on the line above.
        methods=new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>() {
           {"create", Create },
           {"update", Update },
           {"delete", Delete },
           {"list", List }
       };
    }

    
    #endregion builder


    public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
    {

        // An unknown method name does not throw or reach the service; it falls through to a reply
        // that only echoes the request identifiers and a message.
        if (methods.ContainsKey(request.Method.ToLower()))
        {
            return await methods[request.Method.ToLower()](request);
        }
        else
        {
            return new DTOApiResponse
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { Message = "Method not allowed" }
            };
        }
    }

    #region method
    public async Task<DTOApiResponse> Create(DTOApiRequest request)
    {
        var vm = request.Body.ConvertToObject<VMSendMessage.VMCreate>();
        ResponseApi response = await thisService.Create(vm);
        return new DTOApiResponse(request,response);
    }

    public async Task<DTOApiResponse> Update(DTOApiRequest request)
    {
        var vm = request.Body.ConvertToObject<VMSendMessage.VMUpdate>();
        ResponseApi response = await thisService.Update(vm);
        return new DTOApiResponse(request, response);
    }

    public async Task<DTOApiResponse> Delete(DTOApiRequest request)
    {
        var vm = request.Body.ConvertToObject<VMSendMessage.VMDelete>();
        ResponseApi response = await thisService.Delete(vm);
        return new DTOApiResponse(request, response);
    }

    public async Task<DTOApiResponse> List(DTOApiRequest request)
    {
        var vm = request.Body.ConvertToObject<VMSendMessage.VMList>();
        ResponseApiWithListData<DTOSendMessage.DTOList> response = await thisService.List(vm);
        return new DTOApiResponse(request, response);
    }
    #endregion method
}

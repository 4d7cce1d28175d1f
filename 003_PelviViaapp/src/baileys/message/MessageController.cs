/*
 * Handles message events from the Baileys side by passing "send" and "update" to MessageService,
 * using the lowercased Method as the key. Send wraps its result with the third DTOResponse
 * argument set to true, while Update uses the two-argument constructor. Update catches any
 * exception from turning the body into its model or from the service call. It then reports the
 * exception under Api "Exception" and Method "Message/Update" instead of letting it propagate.
 */
using PelviVia.app.shared.entities;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOBaileys;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

using PelviVia.app.shared.DTO;


namespace PelviVia.app.baileys.message;
public class MessageController : ICMBaileysBaseController
{
    private Dictionary<string, Func<DTORequest, Task<DTOResponse>>> methods;
    private readonly MessageService thisService;
    public string controllerName { get { return "Message"; } }


    public MessageController(VMSystem system, AppDbContext db)
    {
        this.thisService = new MessageService(system, db);

        // Only two methods are registered; anything else gets "Method not allowed".
        methods = new Dictionary<string, Func<DTORequest, Task<DTOResponse>>>()
        {
            { "send", Send },
            { "update", Update }
            
        };
    }

    public async Task<DTOResponse> HandleAsync(DTORequest request)
    {
        if (methods.ContainsKey(request.Method.ToLower()))
        {
            return await methods[request.Method.ToLower()](request);
        }

        return new DTOResponse()
        {
            SendToWeb = request.SendToWeb,
            Api = request.Api,
            Method = request.Method,
            Data = "Method not allowed"
        };
    }

    public async Task<DTOResponse> Send(DTORequest request)
    {
        VMMessage.VMSend model = request.Body.ConvertToObject<VMMessage.VMSend>();
        ResponseApi response = await this.thisService.Send(model);

        return new DTOResponse(request, response, true);
    }

    public async Task<DTOResponse> Update(DTORequest request)
    {
        try
        {
            VMMessage.VMUpdate model = request.Body.ConvertToObject<VMMessage.VMUpdate>();
            ResponseApi response = await this.thisService.Update(model);

            return new DTOResponse(request, response);
        }
        catch (Exception ex)
        {
            // These assignments change the incoming request object itself, so the error response
            // built from it carries the new names in place of the original ones.
            request.Api = "Exception";
            request.Method = "Message/Update";

            ResponseApi responseExc = new ResponseApi()
            {
                Message = ex.Message,
                Exception = ex.ToString()
            };

            return new DTOResponse(request, responseExc);
        }
    }

    

}

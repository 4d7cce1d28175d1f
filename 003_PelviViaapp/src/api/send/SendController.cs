/*
 * Handles Send API requests by method name. HandleAsync lowercases request.Method and looks it up
 * in a table of six handlers. Each handler turns request.Body into its nested VMSend view model,
 * awaits the matching SendService call, and wraps the request and result in a DTOApiResponse. The
 * service is built once per controller around the db supplied by the router, so every handler in a
 * request shares that context.
 */
using PelviVia.app.shared.entities;
using PelviVia.app.shared.DTO;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;

using PelviVia.app.shared.database;

using static PelviVia.app.api.send.VMSend;


namespace PelviVia.app.api.send;
public class SendController : ICMApiBaseController
{
    /// <summary>
    /// Lowercase method names mapped to the handler methods below; HandleAsync lowercases the
    /// incoming name before indexing.
    /// </summary>
    private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
    private readonly SendService thisService;
    public string controllerName { get { return "Send"; } }


    public SendController(VMSystem system, AppDbContext db)
    {
        this.thisService = new SendService(system, db);

        methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>()
        {
            { "create", Create },
            { "update", Update },
            { "delete" , Delete },
            { "list" , List },
            { "sendmessage" , SendMessage },
            { "detail" , Detail }
		};
    }

    public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
    {
        // Lowercasing makes the match ignore case. For example, "SendMessage" and "sendmessage"
        // both reach the SendMessage handler.
        if (methods.ContainsKey(request.Method.ToLower()))
        {
            return await methods[request.Method.ToLower()](request);
        }

        // An unknown method echoes RequestId, Api and Method and puts "Method not allowed" in Data
        // instead of throwing.
        return new DTOApiResponse()
        {
            RequestId = request.RequestId ,
			Api = request.Api ,
            Method = request.Method,
            Data = "Method not allowed"
        };
    }

    /// <summary>
    /// Create returns the Guid the service reports for the new record in the response data.
    /// </summary>
    public async Task<DTOApiResponse> Create(DTOApiRequest request)
    {
        VMCreate model = request.Body.ConvertToObject<VMCreate>();
        ResponseApiWithData<Guid> response = await this.thisService.Create(model);

        return new DTOApiResponse(request, response);
    }

    public async Task<DTOApiResponse> Update(DTOApiRequest request)
    {
        VMUpdate model = request.Body.ConvertToObject<VMUpdate>();
        ResponseApi response = await this.thisService.Update(model);

        return new DTOApiResponse(request, response);
    }

    public async Task<DTOApiResponse> Delete(DTOApiRequest request)
    {
		VMDelete model = request.Body.ConvertToObject<VMDelete>();
        ResponseApi response = await this.thisService.Delete(model);

        return new DTOApiResponse(request, response);
    }

    /// <summary>
    /// List returns a list of DTOSend.DTOList rows.
    /// </summary>
    public async Task<DTOApiResponse> List(DTOApiRequest request)
    {
		VMList model = request.Body.ConvertToObject<VMList>();
        ResponseApiWithListData<DTOSend.DTOList> response = await this.thisService.List(model);

        return new DTOApiResponse(request, response);
    }

    /// <summary>
    /// SendMessage also yields a Guid from the service, wrapped the same way as Create.
    /// </summary>
    public async Task<DTOApiResponse> SendMessage(DTOApiRequest request)
    {
		VMSendMessage model = request.Body.ConvertToObject<VMSendMessage>();
		ResponseApiWithData<Guid> response = await this.thisService.SendMessage(model);

        return new DTOApiResponse(request, response);
    }


    /// <summary>
    /// Detail returns a single DTOSend.DTOList, the same shape as one List row.
    /// </summary>
    public async Task<DTOApiResponse> Detail(DTOApiRequest request)
    {
        VMDetail model = request.Body.ConvertToObject<VMDetail>();
		ResponseApiWithData<DTOSend.DTOList> response = await this.thisService.Detail(model);

        return new DTOApiResponse(request, response);
    }

}

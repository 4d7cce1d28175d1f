/*
 * Handles connection events arriving on the Baileys side (open, scanqr, close, ready) and passes
 * them to ConnectionService. Dispatch works like the API controllers, using the lowercased Method
 * as the key, but with DTORequest and DTOResponse. Each handler wraps the service result in a
 * DTOResponse whose third constructor argument is true for open, ready and scanqr. For close it is
 * true only when the reported status code is Unauthorized. Unknown methods echo SendToWeb, Api and
 * Method with "Method not allowed".
 */
using PelviVia.app.shared.entities;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOBaileys;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

using PelviVia.app.shared.DTO;
using static PelviVia.app.baileys.connection.VMConnection;


namespace PelviVia.app.baileys.connection;
public class ConnectionController : ICMBaileysBaseController
{
    /// <summary>
    /// Handler table keyed by lowercase method name.
    /// </summary>
    private Dictionary<string, Func<DTORequest , Task<DTOResponse>>> methods;
    private readonly ConnectionService thisService;
    public string controllerName { get { return "Connection"; } }


    public ConnectionController(VMSystem system, AppDbContext db)
    {
        this.thisService = new ConnectionService(system, db);

        methods = new Dictionary<string, Func<DTORequest , Task<DTOResponse>>>()
        {
            { "open", Open },
            { "scanqr", ScanQr },
			{ "close", Close },
			{ "ready", Ready }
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

	/// <summary>
	/// Ready calls no service and always reports success.
	/// </summary>
	public async Task<DTOResponse> Ready(DTORequest request)
	{
		ResponseApi response = new ResponseApi()
		{
			IsSuccess = true,
			Message = "Conexión lista"
		};

		return new DTOResponse(request, response , true);
	}

	public async Task<DTOResponse> Open(DTORequest request)
    {
        ResponseApi response = await this.thisService.Open();

        return new DTOResponse(request, response , true);
    }

    public async Task<DTOResponse> Close(DTORequest request)
    {
		// The close payload carries the status code under error.output.statusCode. Both the
		// service and the line below read it there.
		VMClose model = request.Body.ConvertToObject<VMClose>();
        ResponseApi response = await this.thisService.Close( model);

        // The flag is true only for an Unauthorized close, which is the case where the service
        // deletes the stored profile folder. A StreamError or any other code passes false.
        return new DTOResponse(request, response, model.error.output.statusCode == VMClose.EnumStatusCode.Unauthorized);
    }

    public async Task<DTOResponse> ScanQr(DTORequest request)
    {
        VMScanQr model = request.Body.ConvertToObject<VMScanQr>();
        // On success, Data holds a PNG data URI of the QR code, ready to pass along in the
        // response.
        ResponseApiWithData<string> response = await this.thisService.ScanQr(model);

        return new DTOResponse(request, response , true);
    }

    

}

/*
 * Routes each incoming webview API request to a controller picked by the request's Api name. Each
 * call builds a new controller around the database context it is given. The controllers are made
 * by factory lambdas that capture the VMSystem passed to the constructor. This gives every request
 * its own controller and service while they all share that one system object.
 */
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.database;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.api.contactGroup;
using PelviVia.app.api.send;
using PelviVia.app.api.campaign;
using PelviVia.app.api.campaignMessage;
using PelviVia.app.api.sendMessage;
using PelviVia.app.api.file;
using PelviVia.app.api.sendHistory;
using PelviVia.app.api.gallery;
using PelviVia.app.api.sendContact;
using PelviVia.app.api.combo;
using PelviVia.app.api.configuration;


namespace PelviVia.app.api;

public class ApiRouter
{
	/// <summary>
	/// Keys are lowercase names, and each value is a factory rather than a ready instance. This
	/// lets each controller be bound to whichever db a request brings.
	/// </summary>
	private readonly Dictionary<string, Func<AppDbContext , ICMApiBaseController>> controllers;

	public ApiRouter(VMSystem system)
	{

        controllers = new Dictionary<string, Func<AppDbContext , ICMApiBaseController>>
        {
            { "contactgroup", db => new ContactGroupController(system,db) },
            { "contact", db => new ContactController(system,db) },
			{ "send", db => new SendController(system,db) },
			{ "campaign", db => new CampaignController(system,db) },
			{ "campaignmessage", db => new CampaignMessageController(system,db) },
			{ "sendmessage", db => new SendMessageController(system,db) },
			{ "sendcontact", db => new SendContactController(system,db) },
			{ "file", db => new FileController(system,db) },
			{ "sendhistory", db => new SendHistoryController(system,db) },
			{ "gallery", db => new GalleryController(system,db) },
			{ "combo", db => new ComboController(system,db) },
			{ "configuration", db => new ConfigurationController(system,db) },

		};
	}

	public async Task<DTOApiResponse> ProcessRequestAsync(DTOApiRequest request , AppDbContext db)
	{
        // The name is lowercased before lookup, so the match ignores case. For example, Api "Send"
        // becomes "send" and selects SendController.
        if (controllers.TryGetValue(request.Api.ToLower(), out var controllerFactoryFunc))
		{
			// The new controller, and the service it creates inside, use this db for this request
			// only.
			var controller = controllerFactoryFunc(db);
			return await controller.HandleAsync(request);
		}

		// An unknown Api returns an ordinary response instead of throwing. It echoes RequestId,
		// Api and Method, so the caller can still pair it with its request, and sets Data to "API
		// not found".
		return new DTOApiResponse()
		{
			RequestId = request.RequestId ,
			Api = request.Api ,
			Method = request.Method ,
			Data = "API not found"
		};
	}
}

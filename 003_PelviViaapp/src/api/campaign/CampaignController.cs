using PelviVia.app.shared.database;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.campaign
{
    /// <summary>
    /// Routes "Campaign" API requests to the create, update, delete and list actions of the
    /// campaign service.
    /// </summary>
    public class CampaignController : ICMApiBaseController
    {
        /// <summary>
        /// Especifica el nombre del controlador.
        /// </summary>
        public string controllerName => "Campaign";

        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
        private readonly CampaignService thisService;

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="CampaignController"/>.
        /// Configura los métodos disponibles y el servicio relacionado.
        /// </summary>
        /// <param name="system">Sistema que proporciona información de ejecución y contexto.</param>
        /// <param name="db">Contexto de la base de datos para operaciones relacionadas.</param>
        public CampaignController(VMSystem system, AppDbContext db)
        {
            thisService = new CampaignService(system, db);
            // Keys are written in lowercase because HandleAsync lowercases the requested method
            // before lookup. An entry like "Create" would never match, so any new method needs a
            // lowercase key here.
            methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>()
            {
                { "create", Create },
                { "update", Update },
                { "delete", Delete },
                { "list", List },

            };
        }

        /// <summary>
        /// Maneja las solicitudes entrantes según el método especificado en la solicitud.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud.</param>
        /// <returns>Una respuesta asincrónica con los datos procesados.</returns>
        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // There is no try here, unlike ContactController. A null Method, or a body that
            // ConvertToObject cannot read, throws out of HandleAsync to the caller. It does not
            // come back as a response with the RequestId.
            if (methods.ContainsKey(request.Method.ToLower()))
                return await methods[request.Method.ToLower()].Invoke(request);

            // Unknown methods return an anonymous object with only a message, so there is no
            // IsSuccess or Exception field for the webview to read.
            return new DTOApiResponse
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { Message = "Method not allowed" }
            };
        }

        /// <summary>
        /// Maneja la creación de una entidad.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud para crear una entidad.</param>
        /// <returns>Respuesta con el resultado de la creación.</returns>
        public async Task<DTOApiResponse> Create(DTOApiRequest request)
        {
            // The body must convert to the view model for this action. Each action reads its own
            // VMCampaign type.
            VMCampaign.VMCreate model = request.Body.ConvertToObject<VMCampaign.VMCreate>();
            var result = await thisService.Create(model);
            return new DTOApiResponse(request, result);
        }

        /// <summary>
        /// Maneja la actualización de una entidad.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud para actualizar una entidad.</param>
        /// <returns>Respuesta con el resultado de la actualización.</returns>
        public async Task<DTOApiResponse> Update(DTOApiRequest request)
        {
            VMCampaign.VMUpdate model = request.Body.ConvertToObject<VMCampaign.VMUpdate>();
            var result = await thisService.Update(model);
            return new DTOApiResponse(request, result);
        }

        /// <summary>
        /// Maneja la eliminación de una entidad.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud para eliminar una entidad.</param>
        /// <returns>Respuesta con el resultado de la eliminación.</returns>
        public async Task<DTOApiResponse> Delete(DTOApiRequest request)
        {
            VMCampaign.VMDelete model = request.Body.ConvertToObject<VMCampaign.VMDelete>();
            var result = await thisService.Delete(model);
            return new DTOApiResponse(request, result);
        }

        /// <summary>
        /// Obtiene una lista de entidades.
        /// </summary>
        /// <param name="request">Objeto que contiene los parámetros para obtener la lista.</param>
        /// <returns>Respuesta con la lista de entidades.</returns>
        public async Task<DTOApiResponse> List(DTOApiRequest request)
        {
            VMCampaign.VMList model = request.Body.ConvertToObject<VMCampaign.VMList>();
            var result = await thisService.List(model);
            return new DTOApiResponse(request, result);
        }
    }
}

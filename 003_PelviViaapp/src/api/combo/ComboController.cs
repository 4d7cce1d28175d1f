using PelviVia.app.api.contact;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

namespace PelviVia.app.api.combo
{
    /// <summary>
    /// Serves filtered pick lists of contacts and contact groups for the webview.
    /// </summary>
    public class ComboController : ICMApiBaseController
    {
        /// <summary>
        /// Especifica el nombre del controlador.
        /// </summary>
        public string controllerName => "Combo";

        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
        private readonly ComboService thisService;

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="ComboController"/>.
        /// Configura los métodos disponibles y el servicio relacionado.
        /// </summary>
        /// <param name="system">Sistema que proporciona información de ejecución y contexto.</param>
        /// <param name="db">Contexto de la base de datos para operaciones relacionadas.</param>
        public ComboController(VMSystem system, AppDbContext db)
        {
            thisService = new ComboService(system, db);
            // Keys are lowercase, and HandleAsync lowercases the requested method. So
            // "ContactGroups" and "contactgroups" reach the same action.
            methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>()
            {
                { "contacts", Contacts},
                { "contactgroups", ContactGroups},
            };
        }

        /// <summary>
        /// Maneja las solicitudes entrantes según el método especificado en la solicitud.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud.</param>
        /// <returns>Una respuesta asincrónica con los datos procesados.</returns>
        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // There is no try here. A null Method or a body that fails to convert throws to the
            // caller instead of returning a response. Errors inside the service are caught there
            // and returned in the result.
            if (methods.ContainsKey(request.Method.ToLower()))
                return await methods[request.Method.ToLower()].Invoke(request);

            // Unknown methods get an anonymous object with only a message, so the caller sees no
            // IsSuccess flag.
            return new DTOApiResponse
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { Message = "Method not allowed" }
            };
        }

        /// <summary>
        /// Maneja las solicitudes relacionadas con la lista de contactos.
        /// </summary>
        /// <param name="request">Objeto que contiene los parámetros de la solicitud.</param>
        /// <returns>Respuesta con la lista de contactos.</returns>
        public async Task<DTOApiResponse> Contacts(DTOApiRequest request)
        {
            VMCombo.VMContacts model = request.Body.ConvertToObject<VMCombo.VMContacts>();
            var result = await thisService.Contacts(model);
            return new DTOApiResponse(request, result);
        }

        /// <summary>
        /// Maneja las solicitudes relacionadas con la lista de grupos de contactos.
        /// </summary>
        /// <param name="request">Objeto que contiene los parámetros de la solicitud.</param>
        /// <returns>Respuesta con la lista de grupos de contactos.</returns>
        public async Task<DTOApiResponse> ContactGroups(DTOApiRequest request)
        {
            VMCombo.VMContactGroups model = request.Body.ConvertToObject<VMCombo.VMContactGroups>();
            var result = await thisService.ContactGroups(model);
            return new DTOApiResponse(request, result);
        }
    }
}

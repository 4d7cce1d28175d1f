using PelviVia.app.api.contact;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

namespace PelviVia.app.api.contactGroup
{
    /// <summary>
    /// Routes webview requests for the "Contact" API to contact-service actions by method name. Any
    /// failure inside an action comes back as a response and is never thrown.
    /// </summary>
    public class ContactController : ICMApiBaseController
    {
        /// <summary>
        /// Especifica el nombre del controlador.
        /// </summary>
        public string controllerName => "Contact";

        /// <summary>
        /// Keys are lowercase method names. HandleAsync lowercases the incoming name before lookup,
        /// so a key with an uppercase letter could never be reached.
        /// </summary>
        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
        private readonly ContactService thisService;

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="ContactController"/>.
        /// Configura los métodos disponibles y el servicio relacionado.
        /// </summary>
        /// <param name="system">Sistema que proporciona información de ejecución y contexto.</param>
        /// <param name="db">Contexto de la base de datos para operaciones relacionadas.</param>
        public ContactController(VMSystem system, AppDbContext db)
        {
            thisService = new ContactService(system, db);
            // Each key is lowercase, so requests naming "ListByContactGroup" or
            // "LISTBYCONTACTGROUP" both map to "listbycontactgroup".
            methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>()
            {
                { "create", Create },
                { "update", Update },
                { "delete", Delete },
                { "list", List },
                { "import", Import },
                { "listbycontactgroup", ListByContactGroup },
            };
        }

        /// <summary>
        /// Maneja las solicitudes entrantes según el método especificado en la solicitud.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud.</param>
        /// <returns>Una respuesta asincrónica con los datos procesados.</returns>
        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // This try turns any exception into a response carrying the message and full exception
            // text, so the caller still gets its RequestId back. That includes a body that cannot
            // be converted and a failing service call.
            try
            {
                // Method is lowercased here, so a null Method throws, and the catch below reports
                // it.
                if (methods.ContainsKey(request.Method.ToLower()))
                    return await methods[request.Method.ToLower()].Invoke(request);

                // An unknown method gets an anonymous object holding only a message, not a
                // ResponseApi, so IsSuccess and Exception are absent.
                return new DTOApiResponse
                {
                    RequestId = request.RequestId,
                    Api = request.Api,
                    Method = request.Method,
                    Data = new { Message = "Method not allowed" }
                };
            }
            catch (Exception ex)
            {
                return new DTOApiResponse
                {
                    RequestId = request.RequestId,
                    Api = request.Api,
                    Method = request.Method,
                    Data = new ResponseApi
                    {
                        Message = ex.Message,
                        Exception = ex.ToString(),
                    }
                };
            }
        }

        /// <summary>
        /// Maneja la creación de una entidad.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud para crear una entidad.</param>
        /// <returns>Respuesta con el resultado de la creación.</returns>
        public async Task<DTOApiResponse> Create(DTOApiRequest request)
        {
            // The body is converted to the action's view model before the service runs. If
            // conversion fails, the catch in HandleAsync handles it.
            VMContact.VMCreate model = request.Body.ConvertToObject<VMContact.VMCreate>();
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
            VMContact.VMUpdate model = request.Body.ConvertToObject<VMContact.VMUpdate>();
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
            VMContact.VMDelete model = request.Body.ConvertToObject<VMContact.VMDelete>();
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
            VMContact.VMList model = request.Body.ConvertToObject<VMContact.VMList>();
            var result = await thisService.List(model);
            return new DTOApiResponse(request, result);
        }

        /// <summary>
        /// Maneja la importación de entidades desde una fuente externa.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la importación.</param>
        /// <returns>Respuesta con el resultado de la importación.</returns>
        public async Task<DTOApiResponse> Import(DTOApiRequest request)
        {
            VMContact.VMImport model = request.Body.ConvertToObject<VMContact.VMImport>();
            var result = await thisService.Import(model);
            return new DTOApiResponse(request, result);
        }

        /// <summary>
        /// Obtiene una lista de contactos por grupo.
        /// </summary>
        /// <param name="request">Objeto que contiene los parámetros para obtener la lista por grupo.</param>
        /// <returns>Respuesta con la lista de contactos por grupo.</returns>
        public async Task<DTOApiResponse> ListByContactGroup(DTOApiRequest request)
        {
            VMContact.VMListByContactGroup model = request.Body.ConvertToObject<VMContact.VMListByContactGroup>();
            var result = await thisService.ListByContactGroup(model);
            return new DTOApiResponse(request, result);
        }
    }
}

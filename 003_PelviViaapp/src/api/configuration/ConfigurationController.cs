using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

namespace PelviVia.app.api.configuration
{
    /// <summary>
    /// Routes "Configuration" API requests. Its only action, "cleardata", deletes the local data
    /// files.
    /// </summary>
    public class ConfigurationController : ICMApiBaseController
    {
        /// <summary>
        /// Especifica el nombre del controlador.
        /// </summary>
        public string controllerName => "Configuration";

        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
        private readonly ConfigurationService thisService;

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="ConfigurationController"/>.
        /// Configura los métodos disponibles y el servicio relacionado.
        /// </summary>
        /// <param name="system">Sistema que proporciona información de ejecución y contexto.</param>
        /// <param name="db">Contexto de la base de datos para operaciones relacionadas.</param>
        public ConfigurationController(VMSystem system, AppDbContext db)
        {
            thisService = new ConfigurationService(system, db);
            // The key is already lowercase, which matches the lowercased method name looked up in
            // HandleAsync.
            methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>()
            {
                { "cleardata", ClearData },
            };
        }

        /// <summary>
        /// Maneja las solicitudes entrantes según el método especificado en la solicitud.
        /// </summary>
        /// <param name="request">Objeto que contiene los detalles de la solicitud.</param>
        /// <returns>Una respuesta asincrónica con los datos procesados.</returns>
        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // There is no try here, unlike ContactController. A null Method or a body that fails
            // to convert throws out of HandleAsync to its caller. Errors while deleting are caught
            // in the service and returned as a response.
            if (methods.ContainsKey(request.Method.ToLower()))
                return await methods[request.Method.ToLower()].Invoke(request);

            return new DTOApiResponse
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { Message = "Method not allowed" }
            };
        }

        /// <summary>
        /// Maneja la eliminación de todos los datos del sistema.
        /// </summary>
        /// <param name="request">Objeto que contiene los parámetros para limpiar los datos.</param>
        /// <returns>Respuesta con el resultado del proceso de eliminación de datos.</returns>
        public async Task<DTOApiResponse> ClearData(DTOApiRequest request)
        {
            VMConfiguration.VMClearData model = request.Body.ConvertToObject<VMConfiguration.VMClearData>();
            var result = await thisService.ClearData(model);
            return new DTOApiResponse(request, result);
        }
    }
}

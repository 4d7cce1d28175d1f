/*
 * Routes file requests to FileService by method name. HandleAsync lowercases the incoming method,
 * runs the matching handler, or answers "Method not allowed" echoing the request's id, api and
 * method. Each handler converts the body into its VMFile model, awaits the service and wraps the
 * result with the original request.
 */
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.database;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.@file
{
    public class FileController : ICMApiBaseController
    {
        /// <summary>
        /// Keys are lowercase and HandleAsync lowercases before lookup, so "Download", "download"
        /// and "DOWNLOAD" all reach Download.
        /// </summary>
        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
        private readonly FileService thisService;

        public string controllerName => "Generic";

        public FileController(VMSystem system, AppDbContext db)
        {
            thisService = new FileService(system, db);
            // Built once per controller; a new operation needs a lowercase key here plus a handler
            // with the same signature.
            methods = new()
            {
                { "select", Select },
                { "download", Download },
            };
        }

        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            if (methods.ContainsKey(request.Method.ToLower()))
            {
                return await methods[request.Method.ToLower()].Invoke(request);
            }
            return new DTOApiResponse()
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { Message = "Method not allowed" },
            };
        }

        public async Task<DTOApiResponse> Select(DTOApiRequest request)
        {
            VMFile.VMSelect model = request.Body.ConvertToObject<VMFile.VMSelect>();
            ResponseApiWithData<DTOFile.DTOSelect> response = await thisService.Select(model);
            return new DTOApiResponse(request, response);
        }
        public async Task<DTOApiResponse> Download(DTOApiRequest request)
        {
            VMFile.VMDownload model = request.Body.ConvertToObject<VMFile.VMDownload>();
            ResponseApi response = await thisService.Download(model);
            return new DTOApiResponse(request, response);
        }
    }
}

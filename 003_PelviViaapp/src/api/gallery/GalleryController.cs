/*
 * Dispatches gallery requests (list, upload, detail) to GalleryService by lowercased method name.
 * The constructor creates the service from VMSystem and the database context and registers the
 * three handlers. HandleAsync finds the handler or returns a "Method not allowed" payload echoing
 * the request's id, api and method. Each handler converts the body into the matching VMGallery
 * model and wraps the service result with the original request.
 */
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.database;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.gallery
{
    public class GalleryController : ICMApiBaseController
    {
        /// <summary>
        /// Keys must stay lowercase, since lookup lowercases the incoming method name first.
        /// </summary>
        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
        private readonly GalleryService thisService;

        public string controllerName => "Generic";

        public GalleryController(VMSystem system, AppDbContext db)
        {
            thisService = new GalleryService(system, db);
            methods = new()
            {
                { "list", List },
                { "upload", Upload },
                { "detail", Detail },
            };
        }

        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // Unknown names fall through to the reply below without touching the service.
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

        public async Task<DTOApiResponse> List(DTOApiRequest request)
        {
            // The service reads Filter, Skip and Take from this model to filter and page the rows.
            VMGallery.VMList model = request.Body.ConvertToObject<VMGallery.VMList>();
            ResponseApiWithListData<DTOGallery.DTOList> response = await thisService.List(model);
            return new DTOApiResponse(request, response);
        }

        public async Task<DTOApiResponse> Upload(DTOApiRequest request)
        {
            VMGallery.VMUpload model = request.Body.ConvertToObject<VMGallery.VMUpload>();
            // Upload carries no file bytes in the body; the service obtains the source path
            // through the selection delegate.
            ResponseApiWithData<DTOGallery.DTOUpload> response = await thisService.Upload(model);
            return new DTOApiResponse(request, response);
        }

        public async Task<DTOApiResponse> Detail(DTOApiRequest request)
        {
            VMGallery.VMDetail model = request.Body.ConvertToObject<VMGallery.VMDetail>();
            ResponseApiWithData<DTOGallery.DTODetail> response = await thisService.Detail(model);
            return new DTOApiResponse(request, response);
        }
    }
}

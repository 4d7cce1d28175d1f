/*
 * Exposes the send-contact operations through one entry point: HandleAsync matches the request's
 * Method name against a fixed table of four handlers. Each handler converts the request Body into
 * the matching VMSendContact model and passes it to a SendContactService built over the same
 * database context. It then wraps the service result in a DTOApiResponse tied to the original
 * request. The table and the service are created once per controller instance, in the constructor.
 */
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.database;
using PelviVia.app.shared.extensions;

namespace PelviVia.app.api.sendContact
{
    public class SendContactController : ICMApiBaseController
    {
        public string controllerName => "SendContact";

        /// <summary>
        /// Keys are lowercase and lookups lowercase the incoming Method, so a key added with
        /// capital letters could never match.
        /// </summary>
        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;

        private readonly SendContactService thisService;

        public SendContactController(VMSystem system, AppDbContext db)
        {
            thisService = new SendContactService(system, db);

            methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>
            {
                { "create", Create },
                { "update", Update },
                { "delete", Delete },
                { "list", List }
            };
        }

        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // A name such as "LIST" becomes "list" and hits the table. An unknown name such as
            // "archive" never reaches the service and gets a reply that echoes RequestId, Api and
            // Method and carries the refusal text in Data.
            if (methods.ContainsKey(request.Method.ToLower()))
            {
                return await methods[request.Method.ToLower()].Invoke(request);
            }
            else
            {
                return new DTOApiResponse
                {
                    RequestId = request.RequestId,
                    Api = request.Api,
                    Method = request.Method,
                    Data = new { Message = "Method not allowed" },
                };
            }

        }

        #region CRUD
        public async Task<DTOApiResponse> Create(DTOApiRequest request)
        {
            VMSendContact.VMCreate model = request.Body.ConvertToObject<VMSendContact.VMCreate>();
            var response = await thisService.Create(model);
            return new DTOApiResponse(request, response);
        }

        public async Task<DTOApiResponse> Update(DTOApiRequest request)
        {
            VMSendContact.VMUpdate model = request.Body.ConvertToObject<VMSendContact.VMUpdate>();
            var response = await thisService.Update(model);
            return new DTOApiResponse(request, response);
        }

        public async Task<DTOApiResponse> Delete(DTOApiRequest request)
        {
            VMSendContact.VMDelete model = request.Body.ConvertToObject<VMSendContact.VMDelete>();
            var response = await thisService.Delete(model);
            return new DTOApiResponse(request, response);
        }

        public async Task<DTOApiResponse> List(DTOApiRequest request)
        {
            VMSendContact.VMList model = request.Body.ConvertToObject<VMSendContact.VMList>();
            var response = await thisService.List(model);
            return new DTOApiResponse(request, response);
        }
        #endregion
    }
}

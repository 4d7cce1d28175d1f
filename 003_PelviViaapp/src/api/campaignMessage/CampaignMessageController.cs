using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;

namespace PelviVia.app.api.campaignMessage
{
    using static VMCampaignMessage;

    /// <summary>
    /// Controller untuk mengelola campaign message.
    /// </summary>
    public class CampaignMessageController : ICMApiBaseController
    {
        /// <summary>
        /// Dictionary untuk memetakan metode request dan response.
        /// </summary>
        private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;

        /// <summary>
        /// Instance dari CampaignMessageService.
        /// </summary>
        private readonly CampaignMessageService thisService;

        /// <summary>
        /// Nama controller.
        /// </summary>
        public string controllerName { get => "CampaignMessage"; }

        /// <summary>
        /// Constructor untuk CampaignMessageController.
        /// </summary>
        /// <param name="system">Sistem VM generic.</param>
        /// <param name="db">Database context.</param>
        public CampaignMessageController(VMSystem system, AppDbContext db)
        {
            // Initialize CampaignMessageService with system and database context
            thisService = new CampaignMessageService(system, db);

            // Map method names to corresponding handler functions
            methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>(){
                {"create", Create},
                {"update", Update},
                {"delete", Delete},
                {"list", List},
                {"all", All}
            };
        }

        /// <summary>
        /// Menangani request secara asinkron berdasarkan metode yang tersedia.
        /// </summary>
        /// <param name="request">Request yang diterima.</param>
        /// <returns>Response yang dikembalikan.</returns>
        public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
        {
            // Check if the requested method is available
            if (methods.ContainsKey(request.Method.ToLower()))
            {
                // Retrieve and execute the corresponding handler function
                return await methods[request.Method.ToLower()].Invoke(request);
            }

            // Return an error response if the method is not allowed
            return new DTOApiResponse()
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { message = "Method not allowed" }
            };
        }

        /// <summary>
        /// Handler untuk metode create.
        /// </summary>
        /// <param name="request">Request yang diterima.</param>
        /// <returns>Response yang dikembalikan.</returns>
        public async Task<DTOApiResponse> Create(DTOApiRequest request)
        {
            // Convert request body to VMCreate object
            VMCreate vm = request.Body.ConvertToObject<VMCreate>();

            // Invoke Create method from thisService
            var response = await thisService.Create(vm);

            // Return response wrapped in DTOApiResponse
            return new DTOApiResponse(request, response);
        }

        /// <summary>
        /// Handler untuk metode update.
        /// </summary>
        /// <param name="request">Request yang diterima.</param>
        /// <returns>Response yang dikembalikan.</returns>
        public async Task<DTOApiResponse> Update(DTOApiRequest request)
        {
            // Convert request body to VMUpdate object
            VMUpdate vm = request.Body.ConvertToObject<VMUpdate>();

            // Invoke Update method from thisService
            var response = await thisService.Update(vm);

            // Return response wrapped in DTOApiResponse
            return new DTOApiResponse(request, response);
        }

        /// <summary>
        /// Handler untuk metode delete.
        /// </summary>
        /// <param name="request">Request yang diterima.</param>
        /// <returns>Response yang dikembalikan.</returns>
        public async Task<DTOApiResponse> Delete(DTOApiRequest request)
        {
            // Convert request body to VMDelete object
            VMDelete vm = request.Body.ConvertToObject<VMDelete>();

            // Invoke Delete method from thisService
            var response = await thisService.Delete(vm);

            // Return response wrapped in DTOApiResponse
            return new DTOApiResponse(request, response);
        }

        /// <summary>
        /// Handler untuk metode list.
        /// </summary>
        /// <param name="request">Request yang diterima.</param>
        /// <returns>Response yang dikembalikan.</returns>
        public async Task<DTOApiResponse> List(DTOApiRequest request)
        {
            // Convert request body to VMList object
            VMList vm = request.Body.ConvertToObject<VMList>();

            // Invoke List method from thisService
            var response = await thisService.List(vm);

            // Return response wrapped in DTOApiResponse
            return new DTOApiResponse(request, response);
        }

        /// <summary>
        /// Handler untuk metode all.
        /// </summary>
        /// <param name="request">Request yang diterima.</param>
        /// <returns>Response yang dikembalikan.</returns>
        public async Task<DTOApiResponse> All(DTOApiRequest request)
        {
            // Convert request body to VMAll object
            VMAll vm = request.Body.ConvertToObject<VMAll>();

            // Invoke All method from thisService
            var response = await thisService.All(vm);

            // Return response wrapped in DTOApiResponse
            return new DTOApiResponse(request, response);
        }
    }

}

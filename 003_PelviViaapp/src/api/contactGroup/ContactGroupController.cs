/*
 * Routes contact group API requests to one of four handlers by the request's method name, matched
 * case-insensitively by lower-casing it first. The constructor builds one service from the system
 * and database context, plus a table mapping lowercase names to handlers. Each handler turns the
 * request body into its own view model, awaits the matching service call and wraps the result with
 * the request in a response. An unknown name gets a response carrying a message instead of a
 * handler result.
 */
using System;
using System.Runtime.CompilerServices;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.DTO.DTOWebview;
using PelviVia.app.shared.database;
using PelviVia.app.shared.extensions;
using PelviVia.app.shared.interfaces;
using PelviVia.app.shared.VM.VMGeneric;

namespace PelviVia.app.api.contactGroup;

public class ContactGroupController : ICMApiBaseController
{
    /// <summary>
    /// Keys must stay lowercase, because HandleAsync lowers the incoming name before the lookup, so
    /// "Create" and "CREATE" both reach "create".
    /// </summary>
    private Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>> methods;
    private readonly ContactGroupService thisService;

    public string controllerName => "ContactGroup";

    public ContactGroupController(VMSystem system, AppDbContext db)
    {
        thisService = new ContactGroupService(system, db);
        this.methods = new Dictionary<string, Func<DTOApiRequest, Task<DTOApiResponse>>>
        {
            { "create", Create },
            { "update", Update },
            { "delete", Delete },
            { "list", List },
        };
    }

    public async Task<DTOApiResponse> HandleAsync(DTOApiRequest request)
    {
        if (methods.ContainsKey(request.Method.ToLower()))
        {
            return await methods[request.Method.ToLower()](request);
        }
        else
        {
            // This fallback only echoes the request id, API and method, with a message in place of
            // any service result.
            return new DTOApiResponse
            {
                RequestId = request.RequestId,
                Api = request.Api,
                Method = request.Method,
                Data = new { message = "Method not allowed" },
            };
        }
    }
    public async Task<DTOApiResponse> Create(DTOApiRequest request)
    {
        VMContactGroup.VMCreate vm = request.Body.ConvertToObject<VMContactGroup.VMCreate>();
        ResponseApi result = await thisService.Create(vm);
        return new DTOApiResponse(request, result);
    }

    public async Task<DTOApiResponse> Update(DTOApiRequest request)
    {
        VMContactGroup.VMUpdate vm = request.Body.ConvertToObject<VMContactGroup.VMUpdate>();
        ResponseApi result = await thisService.Update(vm);
        return new DTOApiResponse(request, result);
    }

    public async Task<DTOApiResponse> Delete(DTOApiRequest request)
    {
        VMContactGroup.VMDelete vm = request.Body.ConvertToObject<VMContactGroup.VMDelete>();
        ResponseApi result = await thisService.Delete(vm);
        return new DTOApiResponse(request, result);
    }

    public async Task<DTOApiResponse> List(DTOApiRequest request)
    {
        VMContactGroup.VMList vm = request.Body.ConvertToObject<VMContactGroup.VMList>();
        // Unlike the other three handlers, which get a plain ResponseApi, this one gets a result
        // that also carries a list of DTOList items.
        ResponseApiWithListData<DTOContactGroup.DTOList> result = await thisService.List(vm);
        return new DTOApiResponse(request, result);
    }
}

/*
 * Same contract for the Baileys side, mapping a DTORequest to a DTOResponse asynchronously.
 */
using DTOBaileys = PelviVia.app.shared.DTO.DTOBaileys;

namespace PelviVia.app.shared.interfaces;

public interface ICMBaileysBaseController
{
    Task<DTOBaileys.DTOResponse> HandleAsync(DTOBaileys.DTORequest request);
    string controllerName { get; }
}

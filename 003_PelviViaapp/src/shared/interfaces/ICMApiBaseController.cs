/*
 * Contract for a handler that answers one webview DTOApiRequest asynchronously and exposes its
 * controllerName.
 */
using DTOWebview = PelviVia.app.shared.DTO.DTOWebview;

namespace PelviVia.app.shared.interfaces;

public interface ICMApiBaseController
{
    Task<DTOWebview.DTOApiResponse> HandleAsync(DTOWebview.DTOApiRequest request);
    string controllerName { get; }
}

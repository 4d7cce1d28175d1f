/*
 * Envelopes for the webview side. A request gets a fresh RequestId when built, and a response
 * built from a request copies that RequestId with Api and Method so the two can be paired.
 * DTOBaileysResponse wraps an action string and data under its own new id.
 */
namespace PelviVia.app.shared.DTO.DTOWebview
{
    public class DTOApiRequest
    {
        public DTOApiRequest()
        {
            RequestId = Guid.NewGuid();
            Api = string.Empty;
            Method = string.Empty;
            Body = string.Empty;
        }
        public Guid RequestId { get; set; }
        public string Api { get; set; }
        public string Method { get; set; }
        public string Body { get; set; }
    }

    public class DTOApiResponse
    {
        public DTOApiResponse()
        {
            // A response built this way gets a new id of its own, so it matches no request.
            RequestId = Guid.NewGuid();
            Api = string.Empty;
            Method = string.Empty;

            Data = new();
        }

        public DTOApiResponse(DTOApiRequest request, object data)
        {
            RequestId = request.RequestId;
            Api = request.Api;
            Method = request.Method;
            Data = data;
        }

        public Guid RequestId { get; set; }
        public string Api { get; set; }
        public string Method { get; set; }
        public object Data { get; set; }
    }

    public class DTOBaileysResponse
    {
        public DTOBaileysResponse(string action, object data)
        {
            RequestId = Guid.NewGuid();
            Action = action;            
            Data = data;
        }

        public DTOBaileysResponse(string action)
        {
            RequestId = Guid.NewGuid();
            Action = action;            
            // Without data, Data is a bare object rather than null.
            Data = new();
        }

        public Guid RequestId { get; set; }
        public string Action { get; set; }
        public object Data { get; set; }
    }
}

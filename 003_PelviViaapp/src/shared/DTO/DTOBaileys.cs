/*
 * Message envelopes for the Baileys link. DTOActions names the action strings, DTORequest and
 * DTOResponse carry an Api and Method pair with a body or data object, and EnumStatus lists the
 * connection states starting at 0.
 */
using PelviVia.app.shared.entities;

namespace PelviVia.app.shared.DTO.DTOBaileys
{
    public class DTOActions
    {
        public const string SCAN_QR = "SCAN_QR";
        public const string CONNECTION_CLOSED = "CONNECTION_CLOSED";
        public const string CONNECTION_OPEN = "CONNECTION_OPEN";
        public const string MESSAGE_RECEIVED = "MESSAGE_RECEIVED";
        public const string MESSAGE_SEND = "MESSAGE_SEND";
    }

    public class DTORequest
    {
        public DTORequest()
        {
            Api = string.Empty;
            Method = string.Empty;
            Body = string.Empty;
        }
        public bool SendToWeb { get; set; }
        public string Api { get; set; }
        public string Method { get; set; }
        public string Body { get; set; }
    }

    public class DTOResponse
    {
        public DTOResponse()
        {
            Api = string.Empty;
            Method = string.Empty;

            // Data starts as a bare object, not null.
            Data = new();
        }

        /// <summary>
        /// Copies Api and Method from the request, so the response carries the same pair. The
        /// parameter shares the property's name, hence this.SendToWeb, and it defaults to false.
        /// </summary>
        public DTOResponse(DTORequest request, object data, bool SendToWeb = false)
        {
            Api = request.Api;
            Method = request.Method;
            Data = data;
            this.SendToWeb = SendToWeb;
        }

        public bool SendToWeb { get; set; }
        public string Api { get; set; }
        public string Method { get; set; }
        public object Data { get; set; }
    }


    public enum EnumStatus
    {
        STARTING = 0,
        SCAN_QR = 1,
        CONNECTED = 2,
        DISCONNECTED = 3,
    }


}

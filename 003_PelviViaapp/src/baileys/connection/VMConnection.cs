/*
 * Mirrors a connection-close payload nested as error.output.statusCode, and carries a QR code
 * string for scanning.
 */
namespace PelviVia.app.baileys.connection;

public static class VMConnection
{
    public class VMClose
    {
        /// <summary>
        /// Only 515 and 401 have names here; any other number held in statusCode matches no member.
        /// </summary>
        public enum EnumStatusCode
        {
            StreamError = 515,
            Unauthorized = 401
        }

        public VMError error { get; set; }

        public class VMError
        {
            public VMOutput output { get; set; }

            public class VMOutput
            {
                public EnumStatusCode statusCode { get; set; }
            }
        }
    }

    public class VMScanQr
    {
        public string QrCode { get; set; }
    }


}

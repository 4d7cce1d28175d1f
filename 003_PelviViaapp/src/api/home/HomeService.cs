/*
 * Encodes text as a QR code PNG and returns the image as a plain base64 string.
 */
using QRCoder;

namespace PelviVia.app.api.home
{
    public class HomeService
    {
        public HomeService() { }

        public string GenerateQRCode(string text)
        {
            QRCodeGenerator generator = new QRCodeGenerator();
            QRCodeData qrCodeData = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
            // Error-correction level Q, 20 pixels per module; no data: prefix is added.
            byte[] bytes = new PngByteQRCode(qrCodeData).GetGraphic(20);
            string qrText = Convert.ToBase64String(bytes);
            return qrText;
        }
    }
}

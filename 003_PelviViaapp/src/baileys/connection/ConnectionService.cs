/*
 * Carries out the connection handlers. Open only reports success. Close uses the close status code
 * to decide whether to delete the saved Baileys profile folder. ScanQr turns the QR text it
 * receives into a base64 PNG data URI. Each method creates its response first, leaves IsSuccess
 * false unless it reaches a success branch, and copies any caught exception's message and full
 * text into Message and Exception.
 */
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.extensions;
using System;

using PelviVia.app.shared.database;

using PelviVia.app.shared.services;
using static PelviVia.app.shared.services.SystemService;
using PelviVia.app.shared.DTO;
using static PelviVia.app.baileys.connection.VMConnection;


namespace PelviVia.app.baileys.connection;
public class ConnectionService
{
    private readonly AppDbContext db;

    public ConnectionService(VMSystem system , AppDbContext db)
    {
        this.db = db;
    }

    public async Task<ResponseApi> Open()
    {
        var response = new ResponseApi();
        try
        {
            response.IsSuccess = true;
            response.Message = "Conexión iniciada correctamente";
        }
        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }

    public async Task<ResponseApi> Close(VMClose model)
    {
		var response = new ResponseApi();
		try
		{
			// On Unauthorized, the profile folder under SystemService.baileysPath is deleted
			// recursively if it exists. A missing folder is skipped rather than treated as an
			// error.
			if (model.error.output.statusCode == VMClose.EnumStatusCode.Unauthorized)
			{
				string profilePath = Path.Combine(SystemService.baileysPath , "profile");
				if (Directory.Exists(profilePath))
					Directory.Delete(profilePath, true);

				response.IsSuccess = true;
				response.Message = "Conexión cerrada por cierre de sesión";

				return response;
			}
			else if (model.error.output.statusCode == VMClose.EnumStatusCode.StreamError)
			{
				response.IsSuccess = true;
				response.Message = "Conexión cerrada";

				return response;
			}

			// Any other status code falls through with IsSuccess left false.
			response.Message = "No se encontró el motivo del cierre de conexión";
			return response;
		}
		catch (Exception ex)
		{
			response.Message = ex.Message;
			response.Exception = ex.ToString();
		}

		return response;
	}

	public async Task<ResponseApiWithData<string>> ScanQr(VMScanQr model)
    {
        var response = new ResponseApiWithData<string>(string.Empty);
        try
        {
            QRCoder.QRCodeGenerator qRCodeGenerator = new QRCoder.QRCodeGenerator();
			// model.QrCode is the raw text to encode, and ECC level Q is the error-correction
			// level requested from QRCoder.
			QRCoder.QRCodeData qRCodeData = qRCodeGenerator.CreateQrCode(model.QrCode, QRCoder.QRCodeGenerator.ECCLevel.Q);
			QRCoder.PngByteQRCode pngByteQRCode = new QRCoder.PngByteQRCode(qRCodeData);
            // Each module is drawn 20 pixels per side. For example, a 21×21 module code is 420
            // pixels across before any quiet zone.
            byte[] qrCodeAsPng = pngByteQRCode.GetGraphic(20);
            
            // The data URI prefix lets the string be used directly as an image source.
            response.Data = $"data:image/png;base64,{Convert.ToBase64String(qrCodeAsPng)}";
            
            response.IsSuccess = true;
            response.Message = "QR generado correctamente";
        }
        catch (Exception ex)
        {
            response.Message = ex.Message;
            response.Exception = ex.ToString();
        }

        return response;
    }

    


}

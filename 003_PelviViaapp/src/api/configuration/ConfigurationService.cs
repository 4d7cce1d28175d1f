using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PelviVia.app.shared.DTO.DTOGeneric;
using PelviVia.app.shared.entities;
using PelviVia.app.shared.VM.VMGeneric;
using PelviVia.app.shared.database;
using PelviVia.app.shared.services;

namespace PelviVia.app.api.configuration
{
    public class ConfigurationService
    {
        private readonly AppDbContext db;

        public ConfigurationService(VMSystem system, AppDbContext db)
        {
            this.db = db;
        }

        public async Task<ResponseApi> ClearData(VMConfiguration.VMClearData model)
        {
            ResponseApi response = new ResponseApi();
            try
            {
                // Pooled connections keep the database file open, so they are released first.
                // Deletes only files directly under databasePath, not subfolders. The first
                // failure stops the loop, so files already deleted stay gone while the response
                // reports the error.
                SqliteConnection.ClearAllPools();
                foreach (var archivo in Directory.GetFiles(SystemService.databasePath))
                    File.Delete(archivo);

                response.IsSuccess = true;
                response.Message = "Datos eliminados exitosamente";
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Exception = ex.ToString();
            }
            return response;
        }
    }
}

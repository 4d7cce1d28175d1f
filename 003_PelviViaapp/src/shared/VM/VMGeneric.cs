/*
 * Holds two optional file delegates, each returning a ResponseApiWithData<string>, and one
 * DTOChannels set created along with the object.
 */
using PelviVia.app.shared.entities;

namespace PelviVia.app.shared.VM.VMGeneric
{
    public class VMSystem
    {
        public Func<string, DTO.DTOGeneric.ResponseApiWithData<string>>? selectFile { get; set; }
        public Func<string, string, DTO.DTOGeneric.ResponseApiWithData<string>>? saveFile { get; set; }

        public DTO.DTOGeneric.DTOChannels channels { get; set; } = new();
    }
}

/*
 * Describes an upload held as an in-memory byte array, with its file name, content type and target
 * container.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class UploadAsBytes
    {
        public string FileName { get; set; }
        public byte[] Content { get;set; }
        public string ContentType { get; set; }
        public string ContainerName { get; set; }
    }
}

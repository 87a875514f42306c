/*
 * Describes an upload whose content is a stream, and this class only holds the reference and never
 * disposes it.
 */
using System.IO;

namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class UploadAsStream
    {
        public string FileName { get; set; }

        public Stream Content { get; set; }

        public string ContentType { get; set; }

        public string ContainerName { get; set; }
    }
}

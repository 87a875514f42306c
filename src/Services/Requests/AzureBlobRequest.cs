/*
 * Names a file and the container it lives in, and both strings start null.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class AzureBlobRequest
    {
        public string FileName { get; set; }
        public string ContainerName { get; set; }

    }
}

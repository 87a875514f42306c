// Stand-in for the maker's CysaRio.Helpers library: the request, response and error types of every service.
namespace CysaRio.Helpers.PortalLogic.Services
{
    public class ServiceRequest<T>
    {
        public ServiceRequest()
        {
        }

        public ServiceRequest(T requestData)
        {
            RequestData = requestData;
        }

        public T RequestData { get; set; }
    }

    public class ServiceResponse
    {
        private readonly List<string> errors = new List<string>();

        public bool HasErrors => errors.Count > 0;

        public void AddError(string message)
        {
            errors.Add(message);
        }

        /// <summary>
        /// The first error, or null when there is none.
        /// </summary>
        public string GetFirstError()
        {
            return errors.FirstOrDefault();
        }
    }

    public class ServiceResponse<T> : ServiceResponse
    {
        public ServiceResponse()
        {
        }

        public ServiceResponse(T responseData)
        {
            ResponseData = responseData;
        }

        public T ResponseData { get; set; }
    }

    /// <summary>
    /// An error already fit to show the caller; services report it without logging.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message)
        {
        }
    }

    public static class ServiceExceptionExtensions
    {
        public static bool IsServiceException(this Exception ex)
        {
            return ex is ServiceException;
        }
    }
}

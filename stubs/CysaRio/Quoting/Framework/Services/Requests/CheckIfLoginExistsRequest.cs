// Stand-in for the maker's CysaRio.Quoting.Framework library: the login check's request.
namespace CysaRio.Quoting.Framework.Services.Requests
{
    public class CheckIfLoginExistsRequest
    {
        public string Login { get; set; }

        public int AgentId { get; set; }
    }
}

/*
 * Treats a user as an admin when the first role claim parses as an integer equal to 1 or 2; a
 * missing or non-numeric role gives false.
 */
using System.Security.Claims;

namespace CysaRio.AgencyPortal.Logic.Helpers
{
    public static class AutorizationExtensions
    {
        public static bool IsAdmin(this ClaimsPrincipal user)
        {
            string roleId = user.FindFirst(ClaimTypes.Role)?.Value;
            {
                if ((int.TryParse(roleId, out int rid)))
                    return rid == 1 || rid == 2; //1 - Administrator;2 - Supervisor
                else
                    return false;
            }
        }
    }
}

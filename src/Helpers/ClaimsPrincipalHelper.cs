/*
 * Checks whether any role claim on a user holds the number of a given PortalRole. A null user or
 * an undefined enum value throws instead of returning false.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using System;
using System.Linq;
using System.Security.Claims;

namespace CysaRio.AgencyPortal.Logic.Helpers
{
    public static class ClaimsPrincipalHelper
    {
        public static bool IsInRole(this ClaimsPrincipal user, PortalRole role)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user), "ClaimsPrincipal cannot be null.");

            if (!Enum.IsDefined(typeof(PortalRole), role))
                throw new ArgumentOutOfRangeException(nameof(role), "Invalid PortalRole value.");

            // The claim value is compared with the role's decimal digits, so a claim holding the
            // role's name never matches. Any role claim can match, not only the first.
            return user.Claims.Any(c => c.Type == ClaimTypes.Role && c.Value == ((int)role).ToString());
        }
    }
}

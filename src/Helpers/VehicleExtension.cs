/*
 * Returns the limit id of the vehicle's first coverage with the given coverage code. It returns 0
 * when the vehicle has no coverage list or no coverage matches.
 */
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Helpers
{
    public static class VehicleExtension
    {
        public static int CoverageLimits(this Vehicle vehicle, CoverageCodeType type)
        {
            return vehicle.Coverages?.FirstOrDefault(X => X.CoverageCodeId == (int)type)?.CoverageLimitId ?? 0;
        }
    }
}

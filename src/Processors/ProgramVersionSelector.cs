/*
 * Picks the program version in force on a given date: the version with the latest effective date
 * that is not after that date, so a version effective exactly on the date qualifies.
 */
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors
{
    public static class ProgramVersionSelector
    {
        public static int GetProgramVersionId(int programId,DateTime effectiveDate, CatalogService catalogService)
        {
            
            var programVersionId = catalogService.GetProgramVersions(programId)
                .Where(X=>X.EffectiveDate <= effectiveDate).OrderByDescending(X=>X.EffectiveDate)
                .FirstOrDefault();
            if (programVersionId == null)
            {
                // If no version starts on or before the date, which includes an empty catalog
                // list, a plain Exception is thrown.
                throw new Exception($"No program version found for program {programId} with effective date {effectiveDate}");
            }
            return programVersionId.ProgramVersionId;
        }
        
    }
}

/*
 * Bundles a driver, a vehicle, an effective date and a county for one program. Driver and Vehicle
 * stay null until they are set.
 */
using System;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class EvaluateDriverRequest
    {
        public int ProgramId { get; set; }
        public Driver Driver { get; set; } 
        public Vehicle Vehicle { get; set; }
        public DateTime EffectiveDate { get; set; }
        public string County { get; set; }
    }
}

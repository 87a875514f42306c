/*
 * Pairs a program id with one vehicle, which is null until it is set.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class EvaluateVehicleRequest
    {
        public int ProgramId { get; set; }
        public Vehicle Vehicle { get; set; } 
    }
}

/*
 * Holds three save requests, each carrying a parent entity and its agents. Every Agents list
 * starts empty, so it is null only if a caller sets it that way.
 */
using System.Collections.Generic;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class SaveAgencyWithChildrenRequest
    {
        public InsuranceAgency Agency { get; set; } 
        /// <summary>
        /// Francise is the only entity here marked nullable; Agency and Office are not.
        /// </summary>
        public InsuranceFranchise? Francise { get; set; }
        public InsuranceOffice Office { get; set; } 
        public List<InsuranceAgent> Agents { get; set; } = [];
    }
    public class SaveFranchiseWithChildrenRequest
    {
        public InsuranceFranchise Franchise { get; set; }
        public InsuranceOffice Office { get; set; } 
        public List<InsuranceAgent> Agents { get; set; } = [];
    }
    public class SaveOfficeWithChildrenRequest
    {
        public InsuranceOffice Office { get; set; }
        public List<InsuranceAgent> Agents { get; set; } = [];
    }


}

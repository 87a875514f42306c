/*
 * Edits the payment plan list items of a program version while protecting the default plan for
 * each term. The current default is looked up through the catalog service. An update or status
 * change that would unset or disable that default is rejected with an error on the response. When
 * an update marks another plan as default, persistence first makes it the default and then saves
 * the item.
 */
using System;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class PaymentPlanService
    {
        private readonly PaymentPlanPersistence persistence;
        private readonly ILogger<PaymentPlanService> logger;
        private readonly CatalogService catalogService;

        public PaymentPlanService(PaymentPlanPersistence persistence, CatalogService catalog, ILogger<PaymentPlanService> logger)
        {
            this.persistence = persistence;
            this.logger = logger;
            this.catalogService = catalog;
        }

        /// <summary>
        /// Example: if plan 5 is the default for term 12, saving plan 5 with IsDefault false fails,
        /// while saving plan 7 with IsDefault true first makes it the default and then saves it.
        /// </summary>
        public ServiceResponse<PaymentPlanListItem> UpdatePaymentPlan(ServiceRequest<PaymentPlanListItem> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            var response = new ServiceResponse<PaymentPlanListItem>();
            try
            {
                PaymentPlanListItem plan = request.RequestData;

                // The default is read from the catalog before any write, so the checks below
                // compare against the state before this update.
                int defaultId = GetDefaultPlan(plan.ProgramId, plan.ProgramVersionId, plan.Term);

                if (defaultId == plan.ProgramPaymentPlanListId && plan.IsDefault == false)
                {
                    throw new Exception("You cannot remove the default status on a plan without specifying an alternative plan to be the default.");
                }

                // When the term has no default, defaultId is 0, so any plan marked default here is
                // made the default.
                if (defaultId != plan.ProgramPaymentPlanListId && plan.IsDefault == true)
                {
                    this.persistence.SetDefault(plan.ProgramId, plan.ProgramVersionId, plan.Term, plan.PaymentPlanListId);
                }

                persistence.UpdatePaymentPlanListItem(plan);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Passes the program, version, term and plan id straight to persistence, with no check
        /// here that the plan exists or is enabled.
        /// </summary>
        public ServiceResponse SetDefaultPlan(ServiceRequest<SetDefaultPlanRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            var response = new ServiceResponse();
            try
            {
                int programId = request.RequestData.ProgramId;
                int versionId = request.RequestData.ProgramVersionId;
                int term = request.RequestData.Term;
                int planId = request.RequestData.PaymentPlanListId;

                persistence.SetDefault(programId, versionId,term, planId);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }


            return response;
        }

        public ServiceResponse SetPlanStatus(ServiceRequest<SetPlanStatusRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));

            var response = new ServiceResponse();
            try
            {
                int planId = request.RequestData.ProgramPaymentPlanListId;
                bool enabled = request.RequestData.IsEnabled;
                int programId = request.RequestData.ProgramId;
                int programVersionId = request.RequestData.ProgramVersionId;
                int term = request.RequestData.Term;

                int defaultId = GetDefaultPlan(programId, programVersionId, term);

                // Disabling any plan other than the current default is allowed, as is enabling the
                // default. The term is used only to find the default and is not passed to
                // SetStatus.
                if (defaultId == planId && enabled == false)
                {
                    throw new Exception("Cannot to disable the default payment plan. Set an alternate payment plan as default first.");
                }

                persistence.SetStatus(planId, enabled, programId, programVersionId);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Returns the ProgramPaymentPlanListId of the first catalog plan for the term that is
        /// flagged as default, or 0 when the catalog returns null or no such plan.
        /// </summary>
        private int GetDefaultPlan(int programId, int programVersionId, int term)
        {
            var plans = this.catalogService.GetPaymentPlans(programId, programVersionId);
            return plans?.FirstOrDefault(X => X.Term == term && X.IsDefault == true)?.ProgramPaymentPlanListId ?? 0;
        }
    }
}

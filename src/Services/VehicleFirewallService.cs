/*
 * Manages per-program vehicle firewall rules and checks a vehicle's coverages against them. Most
 * methods check their ids, delegate to VehicleFirewallPersistence and wrap the result in a
 * ServiceResponse, logging any exception and adding its message as an error instead of rethrowing.
 * ToggleFirewallRule differs: it returns nothing, ignores invalid input and lets persistence
 * failures propagate. EvaluateVehicle resolves a body type code through CatalogPersistence, loads
 * the rules for the vehicle's make, and takes the first enabled matching rule in priority order.
 */
using System;
using System.Data;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Persistence;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

public class VehicleFirewallService
{
    #region Constructors

    public VehicleFirewallService(ILogger<VehicleFirewallService> logger, VehicleFirewallPersistence persistence, CatalogPersistence catalog)
    {
        this.logger = logger;
        this.persistence = persistence;
        this.catalog = catalog;
    }

    #endregion


    #region Services

    /// <summary>
    /// Returns the DataTable persistence produces for the given id; an id of zero or less becomes a
    /// response error, and a null table leaves ResponseData unset with no error.
    /// </summary>
    public ServiceResponse<DataTable> LoadFirewallRuleCounts(ServiceRequest<int> request)
    {
        var response = new ServiceResponse<DataTable>();

        try
        {
            //Validate
            if (request.RequestData <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(request.RequestData));
            }

            //Load
            var data = persistence.LoadFirewallRuleCounts(request.RequestData);
            if (data is not null)
            {
                response.ResponseData = data;
            }
        }
        catch (Exception ex)
        {
            // Nothing is rethrown; callers learn of failure only through the response errors, the
            // same pattern that ends every method here except ToggleFirewallRule.
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Lists a program's rules for one manufacturer, disabled ones included. Manufacturer must be
    /// non-blank but ProgramId is passed through unchecked, and a null result becomes an empty
    /// list.
    /// </summary>
    public ServiceResponse<List<VehicleFirewallRule>> LoadFirewallRules(ServiceRequest<LoadFirewallRuleRequest> request)
    {
        var response = new ServiceResponse<List<VehicleFirewallRule>>();

        try
        {
            //Validate
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            ArgumentException.ThrowIfNullOrWhiteSpace(request.RequestData.Manufacturer, nameof(request.RequestData.Manufacturer));

            var programId = request.RequestData.ProgramId;
            var manufacturer = request.RequestData.Manufacturer;
            var data = persistence.LoadFirewallRules(programId, manufacturer);
            if (data == null)
            {
                data = [];
            }

            // OrderByDescending is stable, so equal priorities keep persistence's order; unlike
            // EvaluateVehicle there is no DateAdded tie-break.
            response.ResponseData = data.OrderByDescending(X => X.Priority).ToList();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// A FirewallRuleId of zero selects insert and any other value, negative included, selects
    /// update; either way the request object itself is returned, with InsertFirewallRule's result
    /// used only as a success check.
    /// </summary>
    public ServiceResponse<VehicleFirewallRule> SaveFirewallRule(ServiceRequest<VehicleFirewallRule> request)
    {
        var response = new ServiceResponse<VehicleFirewallRule>();

        try
        {
            //Validate
            if (request.RequestData == null)
            {
                throw new ArgumentNullException(nameof(request.RequestData));
            }

            var rule = request.RequestData;

            if (rule.FirewallRuleId == 0)
            {
                //Insert
                var insertResult = persistence.InsertFirewallRule(rule);
                if (insertResult <= 0)
                {
                    throw new Exception("Unspecified error found inserting vehicle firewall rule.");
                }
                response.ResponseData = rule;
            }
            else
            {
                //Update
                persistence.UpdateFirewallRule(rule);
                response.ResponseData = rule;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// A non-positive id or a null lookup both become errors, the latter naming the id in its
    /// message.
    /// </summary>
    public ServiceResponse<VehicleFirewallRule> GetFirewallRule(ServiceRequest<int> request)
    {
        var response = new ServiceResponse<VehicleFirewallRule>();

        try
        {
            //Validate
            if (request.RequestData <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(request.RequestData));
            }

            var data = persistence.LoadFirewallRule(request.RequestData);
            if (data == null)
            {
                throw new Exception($"Unable to retrieve Vehicle Firewall Rule {request.RequestData}");
            }

            response.ResponseData = data;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Deletes a rule scoped to its program; both ids must be at least 1, checked ProgramId first.
    /// </summary>
    public ServiceResponse DeleteFirewallRule(ServiceRequest<DeleteFirewallRuleRequest> request)
    {
        var response = new ServiceResponse();

        try
        {
            //Validate
            if (request.RequestData.ProgramId < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(request.RequestData.ProgramId));
            }
            if (request.RequestData.FirewallRuleId < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(request.RequestData.FirewallRuleId));
            }

            persistence.DeleteFirewallRule(request.RequestData.ProgramId, request.RequestData.FirewallRuleId);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    /// <summary>
    /// Has no try block and no response: null data or ids below 1 return silently, and persistence
    /// exceptions reach the caller.
    /// </summary>
    public void ToggleFirewallRule(ServiceRequest<ToggleVehicleFirewallRule> request)
    {
        //Validate
        if (request.RequestData is null)
        {
            return;
        }

        if (request.RequestData.ProgramId < 1)
        {
            return;
        }
        if (request.RequestData.RuleId < 1)
        {
            return;
        }

        persistence.ToggleFirewallRule(request.RequestData.ProgramId, request.RequestData.RuleId, request.RequestData.IsEnabled);
    }



    /// <summary>
    /// Example: enabled rules with priorities 10 and 5 for the vehicle's make, the 10 rule covering
    /// other years only; the 5 rule has BodyType and ModelExpression '*' and AllowLiability false,
    /// so a vehicle holding coverage code 1001 with a positive limit is rejected with that rule's
    /// name.
    /// </summary>
    public ServiceResponse<EvaluateVehicleResponse> EvaluateVehicle(ServiceRequest<EvaluateVehicleRequest> request)
    {
        var response = new ServiceResponse<EvaluateVehicleResponse>();
        // Starting as acceptable means every early return, an unmatched vehicle and even a caught
        // exception leave IsAcceptable true; only the final coverage check sets it false, so
        // callers should read the errors too.
        response.ResponseData = new EvaluateVehicleResponse
        {
            IsAcceptable = true
        };

        try
        {
            //Validate

            if (request.RequestData.ProgramId < 1)
            {
                return response; //Do nothing because no program.
            }
            if (request.RequestData.Vehicle is null)
            {
                throw new ArgumentNullException(nameof(request.RequestData.Vehicle));
            }

            var vehicle = request.RequestData.Vehicle;
            var programId = request.RequestData.ProgramId;

            if (vehicle.Coverages.IsNullOrEmpty())
            {
                return response; //Do nothing because this step only concerns liability and physical damage checks, and we have neither.
            }

            var bodyTypes = catalog.GetBodyTypes(programId, 0);
            // A missing body type list or unknown BodyTypeId yields an empty code, which then
            // passes only rules whose BodyType is '*' or also empty.
            var bt = bodyTypes?.FirstOrDefault(X => X.BodyTypeId == vehicle.BodyTypeId)?.Code ?? string.Empty;

            // A coverage counts only when not deleted and with a positive CoverageLimitId, so a
            // row with limit 0 cannot cause a rejection.
            var hasLiability = vehicle.Coverages.Where(X => !X.IsDeleted).Where(X => X.CoverageCodeId == 1001).Where(X => X.CoverageLimitId > 0).Any();
            var hasPhysicalDamage = vehicle.Coverages.Where(X => !X.IsDeleted).Where(X => X.CoverageCodeId == 1007).Where(X => X.CoverageLimitId > 0).Any();

            // A copy, so the cached list keeps its disabled rules.
            var rules = persistence.LoadFirewallRules(programId, vehicle.Make ?? string.Empty)?.ToList();
            // A null Make is looked up as an empty string; a null or empty rule set leaves the
            // vehicle acceptable.
            if (rules.IsNullOrEmpty())
            {
                return response; //Nothing to evaluate.
            }

            //remove disabled rules.
            rules.RemoveAll(r => !r.IsEnabled);
            // Ties on Priority go to the most recently added rule: two priority-10 rules and a
            // priority-5 rule are tried as newer 10, older 10, then 5. If every rule was disabled
            // the list is empty and nothing matches.
            rules = rules.OrderByDescending(r => r.Priority)
            .ThenByDescending(r => r.DateAdded)
            .ToList();

            VehicleFirewallRule? matchingRule = null;

            for (var i = 0; i < rules.Count; i++)
            {
                if (rules[i].AllVehicles)
                {
                    matchingRule = rules[i];
                    break;
                }

                //Check Years
                var startYear = rules[i].StartYear;
                // An EndYear of 0 is made open-ended by substituting 5000, so StartYear 2015 with
                // EndYear 0 admits a 2020 vehicle; a rule whose range excludes the vehicle is
                // skipped without checking body type or model.
                var endYear = rules[i].EndYear == 0 ? 5000 : rules[i].EndYear;

                if (vehicle.Year.Between(startYear, endYear))
                {
                    //Check body type
                    if (rules[i].BodyType != "*" && !bt.Equals(rules[i].BodyType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // '*' matches any body type; otherwise codes compare case-insensitively
                        // under the current culture, so 'abc' equals 'ABC'.
                        continue; //Body Type doesn't match.
                    }

                    //Check model
                    if (rules[i].ModelExpression != "*" && !vehicle.Model.Test(rules[i].ModelExpression, true))
                    {
                        // '*' matches any model; otherwise the vehicle's Model must pass the Test
                        // extension against the rule's expression.
                        continue; //Model Expression doesn't match
                    }

                    matchingRule = rules[i];
                    break;
                }
            }

            if (matchingRule is null)
            {
                return response; //Nothing matching
            }

            //Check Liability and Physical Damage
            if ((hasLiability && !matchingRule.AllowLiability) || (hasPhysicalDamage && !matchingRule.AllowPhysicalDamage))
            {
                // The first matching rule decides alone; if it allows every coverage kind the
                // vehicle holds, the vehicle stays acceptable and RuleName stays null.
                response.ResponseData.RuleName = matchingRule.RuleName;
                response.ResponseData.IsAcceptable = false;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    #endregion


    #region Private Data

    private readonly ILogger<VehicleFirewallService> logger;
    private readonly VehicleFirewallPersistence persistence;
    /// <summary>
    /// Used only by EvaluateVehicle to turn BodyTypeId into a body type code.
    /// </summary>
    private readonly CatalogPersistence catalog;

    #endregion
}

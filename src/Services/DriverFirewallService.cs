/*
 * Manages per-program driver firewall rules and checks a driver against them. Enable, disable and
 * delete each read the full rule list from persistence, pick one rule by id, change a flag and
 * write it back. Deleting also only sets a flag. EvaluateDriver reads the same list, keeps the
 * enabled, undeleted rules of one program, and walks them in priority order; the first rule that
 * matches decides whether the vehicle's coverages are allowed. Every public method validates its
 * request before its try block, so bad arguments throw to the caller, while failures inside come
 * back as errors on the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.AgencyPortal.Logic.Services.Responses;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.Parsers;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class DriverFirewallService
    {
        private readonly DriverFirewallPersistence driverFirewallPersistence;
        private readonly ILogger<DriverFirewallService> logger;

        public DriverFirewallService(DriverFirewallPersistence driverFirewallPersistence, ILogger<DriverFirewallService> logger)
        {
            this.driverFirewallPersistence = driverFirewallPersistence;
            this.logger = logger;
        }

        /// <summary>
        /// Finds the rule by scanning the whole list from SelectAllRules. A missing id becomes an
        /// error on the response, not an exception to the caller. Exceptions for which
        /// IsServiceException is true are added to the response without being logged.
        /// </summary>
        public ServiceResponse EnableRule(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            if (request.RequestData <= 0)
                throw new ArgumentOutOfRangeException(nameof(ServiceRequest<int>.RequestData));

            var response = new ServiceResponse();
            try
            {
                var rule = driverFirewallPersistence.SelectAllRules()?.FirstOrDefault(r => r.FirewallRuleId == request.RequestData);
                if (rule == null)
                    throw new Exception($"Unable to retrieve Driver Firewall Rule {request.RequestData}");

                rule.IsEnabled = true;
                driverFirewallPersistence.UpdateFirewallRule(rule);
            }
            catch (Exception ex)
            {
                if (!ex.IsServiceException())
                    logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Works like EnableRule but sets IsEnabled to false. A disabled rule is dropped by
        /// EvaluateDriver before matching.
        /// </summary>
        public ServiceResponse DisableRule(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            if (request.RequestData <= 0)
                throw new ArgumentOutOfRangeException(nameof(ServiceRequest<int>.RequestData));

            var response = new ServiceResponse();
            try
            {
                var rule = driverFirewallPersistence.SelectAllRules()?.FirstOrDefault(r => r.FirewallRuleId == request.RequestData);
                if (rule == null)
                    throw new Exception($"Unable to retrieve Driver Firewall Rule {request.RequestData}");

                rule.IsEnabled = false;
                driverFirewallPersistence.UpdateFirewallRule(rule);
            }
            catch (Exception ex)
            {
                if (!ex.IsServiceException())
                    logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// A FirewallRuleId of 0 marks a new rule, which is inserted; any other id is written as an
        /// update. On success ResponseData is the same rule object the caller sent.
        /// </summary>
        public ServiceResponse<DriverFirewallRule> SaveRule(ServiceRequest<DriverFirewallRule> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            var response = new ServiceResponse<DriverFirewallRule>();
            try
            {
                var rule = request.RequestData;

                if (rule.FirewallRuleId == 0)
                {
                    var id = driverFirewallPersistence.InsertFirewallRule(rule);

                    // The id from the insert is only checked for being positive; zero or a
                    // negative value becomes an error on the response.
                    if (id <= 0)
                        throw new Exception("Unspecified error found inserting driver firewall rule.");

                    response.ResponseData = rule;
                }
                else
                {
                    driverFirewallPersistence.UpdateFirewallRule(rule);
                    response.ResponseData = rule;
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsServiceException())
                    logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// RequestData is a program id here. ThrowIfZero rejects only 0, so a negative id passes
        /// and simply matches no rules.
        /// </summary>
        public ServiceResponse<List<DriverFirewallRule>> SelectAllRules(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentOutOfRangeException.ThrowIfZero(request.RequestData);

            var response = new ServiceResponse<List<DriverFirewallRule>>();
            try
            {
                int programId = request.RequestData;
                var rules = driverFirewallPersistence.SelectAllRules();

                // A null list from persistence is treated as empty, giving an empty result rather
                // than an error.
                if (rules == null)
                    rules = new List<DriverFirewallRule>();

                // ProgramId is the only filter applied here, so the result includes disabled
                // rules.
                response.ResponseData = rules.Where(X => X.ProgramId == programId).ToList();
            }
            catch (Exception ex)
            {
                if (!ex.IsServiceException())
                    logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        public ServiceResponse DeleteRule(ServiceRequest<int> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            if (request.RequestData <= 0)
                throw new ArgumentOutOfRangeException(nameof(ServiceRequest<int>.RequestData));

            var response = new ServiceResponse();
            try
            {
                var rule = driverFirewallPersistence.SelectAllRules()?.FirstOrDefault(r => r.FirewallRuleId == request.RequestData);
                if (rule == null)
                    throw new Exception($"Unable to retrieve Driver Firewall Rule {request.RequestData}");

                // A delete only sets a flag. The row stays stored, and SelectAllRules no longer
                // returns it.
                rule.IsDeleted = true;
                driverFirewallPersistence.UpdateFirewallRule(rule);
            }
            catch (Exception ex)
            {
                if (!ex.IsServiceException())
                    logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Decides whether a driver on a given vehicle is acceptable for a program. The response
        /// starts out acceptable and stays that way on every early exit: program id 0, no rules, no
        /// rule left after filtering, no rule matching the driver, or an exception, which also adds
        /// an error.
        /// </summary>
        public ServiceResponse<EvaluateDriverResponse> EvaluateDriver(ServiceRequest<EvaluateDriverRequest> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));
            ArgumentNullException.ThrowIfNull(request.RequestData.Driver);

            var response = new ServiceResponse<EvaluateDriverResponse>(new EvaluateDriverResponse());
            response.ResponseData.IsAcceptable = true;

            try
            {
                int programId = request.RequestData.ProgramId;

                if (programId == 0)
                    return response;

                Driver driver = request.RequestData.Driver;

                Vehicle vehicle = request.RequestData.Vehicle;
                bool hasLiability = false;
                bool hasCollision = false;

                if (vehicle != null)
                {
                    // Each flag is true when the vehicle has an undeleted coverage with that code
                    // and a positive limit id. With no vehicle both flags stay false, so no
                    // matched rule can make the driver unacceptable.
                    hasLiability = vehicle.Coverages.Where(X => !X.IsDeleted).Where(X=>X.CoverageCodeId == 1001).Where(X=>X.CoverageLimitId > 0).Any();
                    hasCollision = vehicle.Coverages.Where(X => !X.IsDeleted).Where(X => X.CoverageCodeId == 1007).Where(X=>X.CoverageLimitId > 0).Any();
                }

                // A copy: the list from persistence may be the cached one shared by every program.
                var rules = driverFirewallPersistence.SelectAllRules()?.ToList();

                if (rules.IsNullOrEmpty())
                {
                    return response;
                }

                rules.RemoveAll(r => !r.IsEnabled || r.IsDeleted);
                rules.RemoveAll(r => r.ProgramId != programId);

                if (rules.IsNullOrEmpty())
                {
                    return response;
                }

                // Rules are ordered by highest Priority, and among equal priorities the newest
                // DateAdded comes first. Because the loop stops at the first match, a broad rule
                // ranked higher hides narrower ones below it. For example, if rules with
                // priorities 5 and 3 both match the driver, only the priority 5 rule decides.
                rules = rules.OrderByDescending(r => r.Priority).ThenByDescending(r=>r.DateAdded).ToList();

                DriverFirewallRule matchedRule = null; 
                for (int x = 0; x < rules.Count; x++)
                {
                    // An AllDrivers rule matches at once, without checking license status, county,
                    // age, experience or points.
                    if (rules[x].AllDrivers)
                    {
                        matchedRule = rules[x];
                        break;
                    }

                    int licenseStatusId = rules[x].LicenseStatusId;

                    // A LicenseStatusId of 0 means the rule ignores license status. Otherwise a
                    // driver without license info never matches.
                    if (licenseStatusId > 0)
                    {
                        if (driver.LicenseInfo == null || driver.LicenseInfo.LicenseStatusId != licenseStatusId)
                        {
                            continue;
                        }
                    }

                    DateTime effectiveDate;

                    // The effective date falls back to today when the request leaves it at
                    // DateTime.MinValue. Both the age check and the experience check measure
                    // against this date.
                    if (request.RequestData.EffectiveDate != DateTime.MinValue)
                        effectiveDate = request.RequestData.EffectiveDate.Date;
                    else
                        effectiveDate = DateTime.Today;

                    // A blank county or "*" matches any county. A specific county needs the
                    // request's county to equal it, ignoring case under the current culture, and a
                    // missing request county fails the rule.
                    if (!string.IsNullOrWhiteSpace(rules[x].County) && rules[x].County != "*")
                    {
                        string ruleCounty = rules[x].County;
                        string driverCounty = request.RequestData.County  ?? string.Empty;

                        
                        if (driverCounty == string.Empty || ruleCounty.Equals(driverCounty, StringComparison.CurrentCultureIgnoreCase) == false)
                        {
                            continue;
                        }
                    }

                    if (rules[x].AgeStart > 0 || rules[x].AgeEnd > 0)
                    {
                        // A driver with no date of birth is aged from today to the effective date,
                        // which gives 0 years when the effective date is today.
                        Age age = Age.GetAge(driver.DateOfBirth ?? DateTime.Today, effectiveDate);

                        // Example: AgeStart 21 and AgeEnd 0 give the range 21 to 500, so a driver
                        // aged 30 on the effective date passes this check, while one aged 18 moves
                        // on to the next rule.
                        int ageEnd = rules[x].AgeEnd == 0 ? 500 : rules[x].AgeEnd;
                        int ageMatch = age.Years;
                        int ageStart = rules[x].AgeStart;
                        if (ageMatch.Between(ageStart, ageEnd) == false)
                            continue;
                    }

                    if (rules[x].ExpirenceStart > 0 || rules[x].ExperienceEnd > 0)
                    {
                        // A rule with an experience range never matches a driver who has no
                        // license info, or whose license date is null or DateTime.MinValue.
                        if (driver.LicenseInfo == null)
                            continue;

                        if (driver.LicenseInfo.DateLicensed == null)
                            continue;

                        if (driver.LicenseInfo.DateLicensed == DateTime.MinValue)
                            continue;

                        Age age = Age.GetAge(driver.LicenseInfo.DateLicensed ?? DateTime.Today, effectiveDate);

                        int experienceMatch = age.Years;
                        int experienceStart = rules[x].ExpirenceStart;
                        // As with AgeEnd, an ExperienceEnd of 0 means no upper bound.
                        int experienceEnd = rules[x].ExperienceEnd == 0 ? 500 : rules[x].ExperienceEnd;

                        if (experienceMatch.Between(experienceStart, experienceEnd) == false)
                            continue;
                    }

                    if (rules[x].PointsStart > 0 || rules[x].PointsEnd > 0)
                    {
                        int pointMatch = 0;
                        int pointStart = rules[x].PointsStart;
                        int pointEnd = rules[x].PointsEnd;

                        if (pointMatch.Between(pointStart, pointEnd) == false)
                            continue;
                    }

                    // Reaching here means the driver met every criterion the rule sets, so this
                    // rule is the match.
                    matchedRule = rules[x];
                    break;
                }

                if (matchedRule == null)
                    return response;

                // Because && binds tighter than ||, the driver is rejected when hasLiability is
                // true and the rule disallows liability, or when hasCollision is true and the rule
                // disallows physical damage. Example: a rule with AllowLiability true and
                // AllowPhysicalDamage false rejects a vehicle with an active 1007 coverage at a
                // positive limit, and the response carries that rule's name.
                if (hasLiability && matchedRule.AllowLiability == false || hasCollision == true && matchedRule.AllowPhysicalDamage == false)
                {
                    response.ResponseData.RuleName = matchedRule.RuleName;
                    response.ResponseData.IsAcceptable = false;
                }
            }
            catch (Exception ex)
            {
                if (!ex.IsServiceException())
                    logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            
            return response;
        }
    }
}

/*
 * Reduces a driver's violation list to the ones a program counts, using the severity and DUI flag
 * from the program version's violation catalog. Subclasses supply ProgramId, ProgramVersionId,
 * Evaluate, and the severity ranking that Initialize builds. FilterList rebuilds that ranking on
 * every call and drops violations that are too old or whose severity is unranked. It then keeps at
 * most one violation per incident date, preferring the higher-ranked severity.
 */
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Processors.Transformer
{

    public abstract class DriverHistoryEvaluator
    {
        /// <summary>
        /// Maps severity to rank: a higher number wins a same-date tie, and a severity missing from
        /// this map is discarded.
        /// </summary>
        protected readonly Dictionary<ViolationSeverity, int> hierarchy = new();
        protected int _scope = 3;
        protected readonly CatalogService lookupService;

        public abstract int ProgramId { get; }
        public abstract int ProgramVersionId { get; }

        public DriverHistoryEvaluator(CatalogService lookupService)
        {
            this.lookupService = lookupService;
        }

        public abstract void Evaluate(Driver driver, DateTime effectiveDate);
        public abstract void Initialize();

        public virtual List<Violation> FilterList(List<Violation> violations, DateTime effectiveDate)
        {
            // Clearing first means each call works only with what Initialize adds this time.
            hierarchy.Clear();
            this.Initialize();
            var violation_list = lookupService.GetViolationList(ProgramId, ProgramVersionId);
            var filtered = new Dictionary<DateTime, Tuple<Violation, ViolationSeverity>>();


            foreach (var violation in violations)
            {
                // A violation whose list id is not in the catalog is skipped. A matched violation
                // has its SeverityId overwritten in place, even if it is dropped later.
                var lookup = violation_list.FirstOrDefault(X=>X.ViolationListId == violation.ViolationListId);

                if (lookup != null)
                {
                    violation.SeverityId = lookup.Severity;
                    var isDui = lookup.IsDUI;
                    var violationDateKey = violation.IncidentDate;

                    // DUIs count for 10 years and other violations for _scope years. With a scope
                    // of 3, a non-DUI from 4 years before the effective date is dropped, while a
                    // DUI of the same age is kept.
                    if (isDui && violation.IncidentDate < effectiveDate.AddYears(-10))
                        continue;
                    if (violation.IncidentDate < effectiveDate.AddYears(_scope * -1) && !isDui)
                        continue;

                    if (hierarchy.ContainsKey(lookup.Severity ))
                    {

                        if (!filtered.ContainsKey(violationDateKey))
                        {
                            filtered.Add(violationDateKey, new Tuple<Violation, ViolationSeverity>(violation, lookup.Severity ));
                        }
                        else
                        {
                            var existingSeverity = filtered[violationDateKey].Item2;
                            // When ranks are equal, the violation seen first is kept.
                            if (hierarchy[existingSeverity] < hierarchy[lookup.Severity ])
                            {
                                filtered[violationDateKey] = new Tuple<Violation, ViolationSeverity>(violation, lookup.Severity );
                            }
                        }
                    }

                }

            }



            return filtered.Values.Select(X => X.Item1).ToList();
        }

        

    }
}

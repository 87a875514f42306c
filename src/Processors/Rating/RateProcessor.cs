/*
 * Sets up program 1's rating by passing every collaborator and the validation trigger unchanged to
 * AbstractRateProcessor. It adds only two things: ProgramId returns 1, and driverHistoryEvaluator
 * returns a ProgramDriverHistoryEvaluator. That evaluator is created once in the constructor from
 * the same catalog service the base receives. Because it is held in a readonly field, every use of
 * one processor instance sees the same evaluator object.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces;
using CysaRio.AgencyPortal.Logic.Processors.Transformer;
using CysaRio.AgencyPortal.Logic.Processors.VehicleInformation.Interfaces;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Transformers.Interfaces;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    /// <summary>
    /// Rates program 1 with the base pipeline and its placeholder premium; driver histories are
    /// scored by the program's driver history evaluator.
    /// </summary>
    public class RateProcessor : AbstractRateProcessor
    {
        private readonly DriverHistoryEvaluator historyEvaluator;

        /// <summary>
        /// When a caller omits validationTrigger it defaults to ValidationTriggers.Rating.
        /// RateProcessorFactory always passes its own trigger, so the default matters only for
        /// direct construction.
        /// </summary>
        public RateProcessor(ILogger<AbstractRateProcessor> logger,
                             IWatchlistProcessorFactory watchlistFactory,
                             CatalogService catalogServices,
                             DriverFirewallFactory driverFirewallFactory,
                             VehicleFirewallFactory vehicleFirewallFactory,
                             AgencySiteSettingsService settingsService,
                             IQuoteTransformationFactory transformerFactory,
                             AbstractValidationFactory validationFactory,
                             IVehicleInformationFactory vehicleInfoFactory,
                             ValidationTriggers validationTrigger = ValidationTriggers.Rating)
            : base(logger, watchlistFactory, catalogServices, driverFirewallFactory, vehicleFirewallFactory, settingsService,
                   transformerFactory, validationFactory, vehicleInfoFactory, validationTrigger)
        {
            this.historyEvaluator = new ProgramDriverHistoryEvaluator(catalogServices);
        }

        public override int ProgramId => 1;

        protected override DriverHistoryEvaluator driverHistoryEvaluator => this.historyEvaluator;
    }
}

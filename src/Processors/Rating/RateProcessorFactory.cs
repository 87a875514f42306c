/*
 * Creates the rate processor for a program id. Only id 1 is accepted, and each call returns a new
 * RateProcessor built from the nine collaborators captured by the primary constructor plus the
 * caller's validation trigger. Those captured parameters are shared by every processor one factory
 * makes, so they all get the same logger, catalog service, settings service and factories. The
 * factory does not cache the processors it returns.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation;
using CysaRio.AgencyPortal.Logic.Processors.Evaluation.Interfaces;
using CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces;
using CysaRio.AgencyPortal.Logic.Processors.VehicleInformation.Interfaces;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Transformers.Interfaces;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Quoting.Framework.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    /// <summary>
    /// Builds program 1's rate processor over the collaborators given here; the vehicle
    /// information factory is only stored by the processor and may be null.
    /// </summary>
    public class RateProcessorFactory(ILogger<AbstractRateProcessor> logger,
                                      IWatchlistProcessorFactory watchlistFactory,
                                      CatalogService catalogService,
                                      DriverFirewallFactory driverFirewallFactory,
                                      VehicleFirewallFactory vehicleFirewallFactory,
                                      AgencySiteSettingsService settingsService,
                                      IQuoteTransformationFactory transformerFactory,
                                      AbstractValidationFactory validationFactory,
                                      IVehicleInformationFactory vehicleInfoFactory) : AbstractRateProcessorFactory
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException for any program other than 1.
        /// </summary>
        public override IRateProcessor CreateRateProcessor(int programId, ValidationTriggers validationTrigger = ValidationTriggers.Rating)
        {
            // The check runs before any object is built. For example, CreateRateProcessor(2)
            // throws with the parameter name programId and the message "No rate processor for
            // program 2".
            if (programId != 1) throw new ArgumentOutOfRangeException(nameof(programId), $"No rate processor for program {programId}");

            return new RateProcessor(logger, watchlistFactory, catalogService, driverFirewallFactory, vehicleFirewallFactory,
                                     settingsService, transformerFactory, validationFactory, vehicleInfoFactory, validationTrigger);
        }
    }
}

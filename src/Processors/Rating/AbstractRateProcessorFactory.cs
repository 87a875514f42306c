/*
 * Base for factories that return an IRateProcessor for a program id, with the validation trigger
 * defaulting to Rating, the same default the rate processor constructor uses.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating
{
    public abstract class AbstractRateProcessorFactory
    {
        protected AbstractRateProcessorFactory() { }
        public abstract IRateProcessor CreateRateProcessor(int programId, ValidationTriggers validationTrigger = ValidationTriggers.Rating);
    }
}

/*
 * Creates a program evaluator from program, county and zip code details.
 */
using CysaRio.AgencyPortal.Logic.Entities;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces
{
	public interface IProgramEvaluatorFactory
	{
		IProgramEvaluator CreateProgramEvaluator(ProgramDetails programDetails, CountyDetails countyDetails, ZipCodeDetails zipCodeDetails);
	}
}

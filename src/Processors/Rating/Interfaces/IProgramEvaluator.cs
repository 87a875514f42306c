/*
 * Evaluates a quote against program rules and returns one evaluation result.
 */
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces
{
	public interface IProgramEvaluator
	{
		ProgramEvaluationResult Evaluate(Quote quote);
	}
}

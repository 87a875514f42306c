using CysaRio.Quoting.Framework.Entities;
using CysaRio.AgencyPortal.Logic.Enums;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces
{
	/// <summary>
	/// The original program, version and term are kept apart from the current values. ProgramId has
	/// no setter here.
	/// </summary>
	public interface IRateProcessor
	{
		Exception Exception { get; }

		bool IsRateSuccessful { get; set; }

		int OriginalProgramId { get; set; }

		int OriginalProgramVersionId { get; set; }

		int ProgramId { get; }

		int ProgramVersionId { get; set; }

		CysaRio.Quoting.Framework.Entities.Quote Quote { get; set; }

		int Term { get; set; }

		int OriginalTerm { get; set; }

		/// <summary>
		/// Performs a rate call to the underlying rating system for the given <see cref="Quote"/>.
		/// </summary>
		RateProcessorResults RateOnly(CysaRio.Quoting.Framework.Entities.Quote quote);
	}
}

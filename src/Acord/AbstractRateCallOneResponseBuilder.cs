/*
 * Builds Rate Call One ACORD quote responses as XML strings, either from a rated quote with its
 * payment plans and optional warnings, or from an exception. Each public build method starts from
 * the scaffold made by CreateBaseResponse. Helper steps then fill sections of the shared
 * PersAutoPolicyQuoteInqRs node, and the result is serialized with the serializer the derived
 * class supplies through GetSerializer. Coverage codes and limits come from the injected catalog
 * service, looked up by the quote's program and program version. Derived builders can override the
 * scaffold and payment option steps, but the contract term, vehicle, warning and serialization
 * steps are fixed.
 */
using CysaRio.Acord;
using CysaRio.Acord.Serializers;
using CysaRio.AgencyPortal.Logic.Models;
using CysaRio.Helpers.Extensions;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Acord
{
	/// <summary>
	/// Abstract base builder for Rate Call One ACORD XML responses.
	/// Owns the ACORD scaffolding (InsuranceSvcRs, PersAutoPolicyQuoteInqRs, PersPolicy)
	/// and the payment option population shared across carrier-specific response builders.
	/// </summary>
	public abstract class AbstractRateCallOneResponseBuilder
	{
		/// <summary>
		/// Catalog source for coverage limits and codes; it is read only in AttachVehicleCoverages.
		/// </summary>
		private readonly CatalogService catalogs;

		/// <summary>
		/// The serializer instance for this builder's ACORD version.
		/// Declared abstract — derived builders must specify their ACORD version explicitly.
		/// </summary>
		protected abstract AcordSerializer GetSerializer();

		protected AbstractRateCallOneResponseBuilder(CatalogService catalogs)
		{
			this.catalogs = catalogs;
		}

		/// <summary>
		/// Creates the empty response tree and copies the request id onto both the service response
		/// and the inquiry response. Every later step writes into the PersPolicy or inquiry node
		/// created here, so overrides must keep those nodes non-null.
		/// </summary>
		protected virtual ACORD CreateBaseResponse(string requestId)
		{
			return new ACORD
			{
				InsuranceSvcRs = new InsuranceSvcRs
				{
					RqUID = requestId,
					PersAutoPolicyQuoteInqRs = new PersAutoPolicyQuoteInqRs
					{
						RqUID = requestId,
						PersPolicy = new PersPolicy()
					}
				}
			};
		}

		/// <summary>
		/// Replaces any existing payment option list and adds one option per view model, in input
		/// order. Each plan is matched to its list item by ProgramPaymentPlanListId.
		/// </summary>
		protected virtual void AttachPaymentOptions(ACORD response, List<PaymentPlanViewModel> planViewModels, List<PaymentPlanListItem> planList)
		{
			response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.PersPolicy.PaymentOption = new List<PaymentOption>();

			foreach (var viewModel in planViewModels)
			{
				// When no list item matches, listItem is null and the option's down payment
				// percent and payment count stay null instead of failing.
				var listItem = planList.FirstOrDefault(p => p.ProgramPaymentPlanListId == viewModel.ProgramPaymentPlanListId);

				var option = response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.PersPolicy.PaymentOption.FluentAdd(new PaymentOption());
				PopulatePaymentOptionFields(option, viewModel, listItem);
			}
		}

		/// <summary>
		/// Maps a PaymentPlanViewModel and PaymentPlanListItem onto an ACORD PaymentOption.
		/// Populates the standard payment option fields and down/monthly installment entries.
		/// </summary>
		protected static void PopulatePaymentOptionFields(PaymentOption option, PaymentPlanViewModel viewModel, PaymentPlanListItem listItem)
		{
			option.Description     = viewModel.PlanName;
			option.DownPaymentPct  = listItem?.DownPayment.ToString();
			option.NumPayments     = listItem?.NumberOfPayments.ToString();
			// The "c" currency format follows the current thread culture, so the text of the
			// amounts depends on where the code runs.
			option.TotalPremium    = viewModel.TotalPremium.ToString("c");
			option.InstallmentInfo = new List<InstallmentInfo>();

			// Installment 0 carries the deposit and installment 1 the monthly premium; each option
			// gets exactly these two entries, not a full schedule.
			option.InstallmentInfo.FluentAdd(new InstallmentInfo
			{
				InstallmentAmt    = new InstallmentAmt { Amt = viewModel.Deposit.ToString("c") },
				InstallmentNumber = "0"
			});

			option.InstallmentInfo.FluentAdd(new InstallmentInfo
			{
				InstallmentAmt    = new InstallmentAmt { Amt = viewModel.MonthlyPremium.ToString("c") },
				InstallmentNumber = "1"
			});
		}

		/// <summary>
		/// Each step writes a separate node of the same response, and the whole tree is serialized
		/// once at the end. Warnings defaults to null, which adds no status entries.
		/// </summary>
		public string BuildSuccessResponse(
			string requestId,
			Quote quote,
			List<PaymentPlanViewModel> planViewModels,
			List<PaymentPlanListItem> planList,
			List<string> warnings = null)
		{
			var response = CreateBaseResponse(requestId);

			AttachPaymentOptions(response, planViewModels, planList);
			AttachContractTerm(response, quote);
			AttachVehicleCoverages(response, quote);
			AttachWarnings(response, warnings);

			return SerializeToXml(response);
		}

		/// <summary>
		/// Error responses carry only the scaffold and a single Error status whose extended
		/// description is the exception message; no policy data is attached.
		/// </summary>
		public string BuildErrorResponse(string requestId, System.Exception ex)
		{
			var response = CreateBaseResponse(requestId);

			response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.MsgStatus = new List<MsgStatus>
			{
				new()
				{
					MsgStatusCd = "Error",
					MsgErrorCd  = "Error",
					ExtendedStatus = new ExtendedStatus
					{
						ExtendedStatusDesc = new List<string> { ex.Message }
					}
				}
			};

			return SerializeToXml(response);
		}

		/// <summary>
		/// Writes the effective date as yyyy-MM-dd and the term as a count of months, so Term 6
		/// gives NumUnits "6" with unit code "MON".
		/// </summary>
		private static void AttachContractTerm(ACORD response, Quote quote)
		{
			response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.PersPolicy.ContractTerm = new ContractTerm
			{
				EffectiveDt  = quote.EffectiveDate.ToString("yyyy-MM-dd"),
				DurationPeriod = new DurationPeriod
				{
					NumUnits          = quote.Term.ToString(),
					UnitMeasurementCd = "MON"
				}
			};
		}

		/// <summary>
		/// Emits one PersVeh per quote vehicle. Each starts with a zero-amount fee coverage,
		/// followed by one coverage per non-deleted quote coverage whose code and limit are both
		/// found in the catalogs.
		/// </summary>
		private void AttachVehicleCoverages(ACORD response, Quote quote)
		{
			var coverageLimits = catalogs.GetCoverageLimits(quote.ProgramId, quote.ProgramVersionId);
			var coverageCodes  = catalogs.GetCoverageCodes(quote.ProgramId, quote.ProgramVersionId);

			response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.PersAutoLineBusiness = new PersAutoLineBusiness
			{
				PersVeh = new List<PersVeh>()
			};

			foreach (var vehicle in quote.Vehicles)
			{
				// The vehicle id is built from the vehicle number, so vehicle 2 becomes "Veh2". A
				// null or empty coverage list gives a full-term amount of "0". Otherwise the
				// non-deleted premiums are summed, so premiums of 100 and 50 plus a deleted 25
				// total 150.
				var persVeh = response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.PersAutoLineBusiness.PersVeh.FluentAdd(new PersVeh
				{
					Id                   = $"Veh{vehicle.VehicleNumber}",
					VehIdentificationNumber = vehicle.VIN,
					ModelYear            = vehicle.Year.ToString(),
					MultiCarDiscountInd  = "0",
					FullTermAmt          = new FullTermAmt
					{
						Amt = vehicle.Coverages.IsNullOrEmpty()
							? "0"
							: vehicle.Coverages.Where(c => !c.IsDeleted).Sum(c => c.Premium).ToString()
					}
				});

				persVeh.Coverage = new List<CysaRio.Acord.Coverage>();

				// The POLFE fee entry is added for every vehicle with a fixed amount of "0", ahead
				// of any rated coverage.
				var feeCoverage = persVeh.Coverage.FluentAdd(new CysaRio.Acord.Coverage());
					feeCoverage.CoverageCd     = "POLFE";
					feeCoverage.CoverageDesc   = "Fee";
					feeCoverage.CreditOrSurcharge = new CreditOrSurcharge
					{
						NumericValue = new NumericValue { FormatCurrencyAmt = new FormatCurrencyAmt { Amt = "0" } }
					};

					// A null coverage list is treated as empty, so the vehicle keeps only the fee
					// entry.
					foreach (var coverage in (vehicle.Coverages ?? []).Where(c => !c.IsDeleted))
					{
						var limit         = coverageLimits.FirstOrDefault(l => l.CoverageLimitId  == coverage.CoverageLimitId);
						var coverageCode  = coverageCodes.FirstOrDefault(c => c.CoverageCodeId == coverage.CoverageCodeId);

						// A coverage whose code or limit id has no catalog match is left out of
						// the response without an error or warning. Its premium still counts in
						// the vehicle's full-term amount above.
						if (coverageCode != null && limit != null)
						{
							var coverageType = persVeh.Coverage.FluentAdd(new CysaRio.Acord.Coverage());
							coverageType.CoverageCd   = coverageCode.Code;
							coverageType.CoverageDesc = coverageCode.Description;
							// Each coverage gets a per-person limit and a per-accident limit, both
							// taken from the matched catalog limit.
							coverageType.Limit = new List<Limit>
							{
								new() { FormatInteger = limit.PerPerson.ToString(),   LimitAppliesToCd = "PerPerson", FormatText = "" },
								new() { FormatInteger = limit.PerAccident.ToString(), LimitAppliesToCd = "PerAcc",    FormatText = "" }
							};
							coverageType.CurrentTermAmt = new CurrentTermAmt { Amt = coverage.Premium.ToString() };
							coverageType.Deductible     = new Deductible    { FormatInteger = limit.Deductible.ToString() };
						}
					}
			}
		}
		/// <summary>
		/// Adds one Warning status per non-blank warning, with the warning text in MsgErrorCd. Null
		/// or empty input leaves the response unchanged.
		/// </summary>
		private static void AttachWarnings(ACORD response, List<string> warnings)
		{
			if (warnings.IsNullOrEmpty()) return;

			// Keeps any status list already present instead of replacing it.
			response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.MsgStatus ??= new List<MsgStatus>();

			foreach (var warning in warnings)
			{
				if (string.IsNullOrWhiteSpace(warning)) continue;

				response.InsuranceSvcRs.PersAutoPolicyQuoteInqRs.MsgStatus.Add(new MsgStatus
				{
					MsgStatusCd = "Warning",
					MsgErrorCd  = warning
				});
			}
		}
		/// <summary>
		/// Asks the derived class for its serializer on every call and returns the serialized
		/// document's outer XML.
		/// </summary>
		private string SerializeToXml(ACORD response)
		{
			var serializer = GetSerializer();
			return serializer.Serialize(response).OuterXml;
		}
	}
}

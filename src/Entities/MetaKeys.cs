/*
 * Constant strings, each a full readable sentence, in four groups: coverage allowances, vehicle
 * and driver limits, mileage block and transform pairs, and evaluation results. Because they are
 * const, their text is compiled into every calling assembly, so a change to a value takes effect
 * only after those callers are rebuilt.
 */
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Entities;
public class MetaKeys
{
	public const string LIABILITY_KEY = "Program doesn't allow Liability";
	public const string PHYSICAL_DAMAGE_KEY = "Program doesn't allow Physical Damage";
	/// <summary>
	/// This text differs from MAX_VEHICLES_KEY, so the two never compare equal as keys.
	/// </summary>
	public const string EXCESS_VEHICLES_KEY = "Quote Exceeds the maximum number of vehicles";
	public const string MINIMUM_LIABILITY_BLOCK_KEY = "Quote doesn't meet the minimum liability mileage requirements";
	/// <summary>
	/// Each mileage category (liability, full coverage, foreign license) has a BLOCK text for a
	/// quote that fails the minimum and a TRANSFORM text for a quote that was changed to meet it.
	/// </summary>
	public const string MINIMUM_LIABILITY_TRANSFORM_KEY = "Quote was transformed to meet the minimum liability mileage requirements";
	public const string MINIMUM_FULL_COVERAGE_BLOCK_KEY = "Quote doesn't meet the minimum full coverage mileage requirements";
	public const string MINIMUM_FULL_COVERAGE_TRANSFORM_KEY = "Quote was transformed to meet the minimum full coverage mileage requirements";
	public const string MINIMUM_FOREIGN_LICENSE_BLOCK_KEY = "Quote doesn't meet the minimum foreign license mileage requirements";
	public const string MINIMUM_FOREIGN_LICENSE_TRANSFORM_KEY = "Quote was transformed to meet the minimum foreign license mileage requirements";
	public const string MAX_VEHICLES_KEY = "Quote exceeds the maximum number of vehicles allowed";
	public const string MAX_DRIVERS_KEY = "Quote exceeds the maximum number of drivers allowed";
	public const string PROGRAM_MANAGEMENT_EVALUATION_KEY = "Passes Program Management Evaluation";
	public const string VEHICLE_FIREWALL_EVALUTATION_KEY = "Passes Vehicle Firewall Evaluation";
	public const string DRIVER_FIREWALL_EVALUATION_KEY = "Passes Driver Firewall Evaluation";
	public const string WATCHLIST_EVALUATION_KEY = "Passes Watch List Evaluation";
	public const string WATCHLIST_EVALUATION_SCORE = "Watch List Evaluation Score";
	public const string PRERATE_EVALUATION_RESULT_KEY = "Pre-Rate Evaluation Result";
}

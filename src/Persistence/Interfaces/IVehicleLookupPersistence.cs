/*
 * Persistence contract for vehicle lookups that narrows from year to make, model and body type, or
 * searches by VIN. VIN and model searches also take an effective date. Every call except the year
 * list takes an optional interim flag, false by default.
 */
using CysaRio.AgencyPortal.Logic.Entities.Interfaces;

namespace CysaRio.AgencyPortal.Logic.Persistence.Interfaces
{
	public interface IVehicleLookupPersistence
	{
		List<int> GetVehicleYears();
		List<string> GetVehicleMakes(int year, bool interim = false);
		List<string> GetVehicleMakes(bool interim = false);
		List<string> GetVehicleModels(int year, string make, bool interim = false);
		List<string> GetVehicleBodyTypes(int year, string make, string model, bool interim = false);
		List<IVINData> GetVehiclesByVIN(string vin, int year, DateTime effectiveDate, bool interim = false);
		List<IVINData> GetVehiclesByModel(int year, string make, string model, string bodyType, DateTime effectiveDate, bool interim = false);
	}
}

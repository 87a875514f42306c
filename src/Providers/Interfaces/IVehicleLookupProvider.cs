/*
 * Vehicle lookup contract that mirrors the persistence calls but returns each result as a string.
 * Unlike the persistence contract, it has no makes overload without a year.
 */
namespace CysaRio.AgencyPortal.Logic.Providers.Interfaces
{
	public interface IVehicleLookupProvider
	{
		string GetVehicleYears();
		string GetVehicleMakes(int year, bool interim = false);
		string GetVehicleModels(int year, string make, bool interim = false);
		string GetVehicleBodyTypes(int year, string make, string model, bool interim = false);
		string GetVehiclesByVIN(string vin, int year, DateTime effectiveDate, bool interim = false);
		string GetVehiclesByModel(int year, string make, string model, string bodyType, DateTime effectiveDate, bool interim = false);
	}
}

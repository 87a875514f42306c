// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
using System.Collections.Generic;

namespace CysaRio.Quoting.Framework.Entities
{
    public class Vehicle
    {
        public string Uuid { get; set; }
        public int VehicleId { get; set; }
        public int VehicleNumber { get; set; }
        public bool IsDeleted { get; set; }
        public string VIN { get; set; }
        public int Year { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string BodyStyle { get; set; }
        public int BodyTypeId { get; set; }
        public string LicensePlate { get; set; }
        public string LicensePlateState { get; set; }
        public int Cylinders { get; set; }
        public int CostNewAmount { get; set; }
        public decimal ActualCashValue { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public bool PurchasedNew { get; set; }
        public int AnnualMileage { get; set; }
        public int OneWayMiles { get; set; }
        public int OdometerReading { get; set; }
        public bool IsSalvaged { get; set; }
        public bool HasDaytimeRunningLights { get; set; }
        public bool HasAntiLockBrakes { get; set; }
        public bool IsFourWheelDrive { get; set; }
        public int PerformanceTypeId { get; set; }
        public int PrimaryUseTypeId { get; set; }
        public int RestraintTypeId { get; set; }
        public int OwnershipTypeId { get; set; }
        public List<Coverage> Coverages { get; set; }
        public MetaData Metadata { get; set; }

        public Vehicle()
        {
            Coverages = new List<Coverage>();
            Metadata = new MetaData();
        }
    }

    public class Coverage
    {
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Catalog CoverageCodeId (1001 bodily injury ... 1008 CDW, see CoverageCodeType).
        /// </summary>
        public int CoverageCodeId { get; set; }
        /// <summary>
        /// Catalog CoverageLimitId; 0 when the coverage is not selected.
        /// </summary>
        public int CoverageLimitId { get; set; }
        public decimal Premium { get; set; }
    }

    /// <summary>
    /// A rating symbol of a vehicle.
    /// </summary>
    public class VehicleSymbol
    {
    }

    /// <summary>
    /// A loss payee or additional interest on a vehicle.
    /// </summary>
    public class AdditionalInterest
    {
        public string Uuid { get; set; }
        public bool IsDeleted { get; set; }
        public int VehicleId { get; set; }
        public int VehicleNumber { get; set; }
        /// <summary>
        /// Catalog AdditionalInterestTypeId.
        /// </summary>
        public int InterestTypeId { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
    }
}

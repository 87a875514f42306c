/*
 * Reads program, county and ZIP code settings through the injected provider, turns the returned
 * DataTable rows into entities, and caches each result under a key suffix built from the method
 * name and its arguments. Every read looks in the cache first, calls the provider only on a miss,
 * maps the first row or every row, and stores the entity or list before returning it. An empty or
 * null table yields null or a new empty list, and nothing is cached for it. Every write passes
 * entity fields to the provider between two RemoveAll calls, so cached reads are dropped around
 * each change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Helpers;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence;

public class ProgramManagementPersistence : AbstractPersistence, IProgramManagementPersistence
{
    /// <summary>
    /// Source of the raw DataTables; this class only maps and caches them and never builds queries
    /// itself.
    /// </summary>
    private readonly ProgramManagementProvider _provider;

    public ProgramManagementPersistence(
        ICacheProvider cache,
        ProgramManagementProvider programDetailsProvider)
        : base(cache)
    {
        _provider = programDetailsProvider;
    }

    /// <summary>
    /// Region name handed to the base cache helpers, so the keys built below are grouped under it.
    /// </summary>
    protected override string CacheRegion => "ProgramDetails";


    /// <summary>
    /// Copies columns from a program row into a new entity; a column is read only when
    /// IsNullOrMissing reports false, so an absent or null column leaves the entity default in
    /// place. The flags here are read as Boolean, unlike the county and ZIP rows.
    /// </summary>
    private ProgramDetails BuildProgramDetails(DataRow row)
    {
        ProgramDetails entity = new();
        if (!row.IsNullOrMissing("ProgramName"))
        {
            entity.ProgramName = row.Field<string>("ProgramName");
        }
        if (!row.IsNullOrMissing("ProgramId"))
        {
            entity.ProgramId = row.Field<Int32>("ProgramId");
        }
        if (!row.IsNullOrMissing("IsEnabled"))
        {
            entity.IsEnabled = row.Field<Boolean>("IsEnabled");
        }
        if (!row.IsNullOrMissing("AllowLiability"))
        {
            entity.AllowLiability = row.Field<Boolean>("AllowLiability");
        }
        if (!row.IsNullOrMissing("AllowPhysicalDamage"))
        {
            entity.AllowPhysicalDamage = row.Field<Boolean>("AllowPhysicalDamage");
        }
        if (!row.IsNullOrMissing("MinimumMileageLiability"))
        {
            entity.MinimumMileageLiability = row.Field<Int32>("MinimumMileageLiability");
        }
        if (!row.IsNullOrMissing("MinimumMileageFullCoverage"))
        {
            entity.MinimumMileageFullCoverage = row.Field<Int32>("MinimumMileageFullCoverage");
        }
        if (!row.IsNullOrMissing("ExcessVehicles"))
        {
            entity.ExcessVehicles = row.Field<Int32>("ExcessVehicles");
        }
        if (!row.IsNullOrMissing("MinimumMileageForeignLicense"))
        {
            entity.MinimumMileageForeignLicense = row.Field<Int32>("MinimumMileageForeignLicense");
        }
        if (!row.IsNullOrMissing("MaxVehicles"))
        {
            entity.MaxVehicles = row.Field<Int32>("MaxVehicles");
        }
        if (!row.IsNullOrMissing("MaxDrivers"))
        {
            entity.MaxDrivers = row.Field<Int32>("MaxDrivers");
        }
        return entity;
    }

    /// <summary>
    /// Same null-guarded copy as the program builder, but this row carries its own AllowLiability
    /// and AllowPhysicalDamage as integers and also has audit columns; it returns a new entity on
    /// every path.
    /// </summary>
    private ZipCodeDetails? BuildZipCodeDetails(DataRow row)
    {
        ZipCodeDetails entity = new();
        if (!row.IsNullOrMissing("ZipCodeId"))
        {
            entity.ZipCodeId = row.Field<Int32>("ZipCodeId");
        }
        if (!row.IsNullOrMissing("CountyId"))
        {
            entity.CountyId = row.Field<Int32>("CountyId");
        }
        if (!row.IsNullOrMissing("ZipCode"))
        {
            entity.ZipCode = row.Field<String>("ZipCode");
        }
        if (!row.IsNullOrMissing("ZipCodeType"))
        {
            entity.ZipCodeType = row.Field<String>("ZipCodeType");
        }
        if (!row.IsNullOrMissing("City"))
        {
            entity.City = row.Field<String>("City");
        }
        if (!row.IsNullOrMissing("AllowLiability"))
        {
            // The stored integer is cast straight to AllowanceType, so a column value of 2 becomes
            // (AllowanceType)2 whether or not the enum names that value.
            entity.AllowLiability = (AllowanceType)row.Field<Int32>("AllowLiability");
        }
        if (!row.IsNullOrMissing("AllowPhysicalDamage"))
        {
            entity.AllowPhysicalDamage = (AllowanceType)row.Field<Int32>("AllowPhysicalDamage");
        }
        if (!row.IsNullOrMissing("MinimumMileageLiability"))
        {
            entity.MinimumMileageLiability = row.Field<Int32>("MinimumMileageLiability");
        }
        if (!row.IsNullOrMissing("MinimumMileageFullCoverage"))
        {
            entity.MinimumMileageFullCoverage = row.Field<Int32>("MinimumMileageFullCoverage");
        }
        if (!row.IsNullOrMissing("MinimumMileageForeignLicense"))
        {
            entity.MinimumMileageForeignLicense = row.Field<Int32>("MinimumMileageForeignLicense");
        }
        if (!row.IsNullOrMissing("DateAdded"))
        {
            entity.DateAdded = row.Field<DateTimeOffset>("DateAdded");
        }
        if (!row.IsNullOrMissing("LastModified"))
        {
            entity.LastModified = row.Field<DateTimeOffset>("LastModified");
        }
        if (!row.IsNullOrMissing("IsDeleted"))
        {
            entity.IsDeleted = row.Field<Boolean>("IsDeleted");
        }
        if (!row.IsNullOrMissing("ExcessVehicles"))
        {
            entity.ExcessVehicles = row.Field<Int32>("ExcessVehicles");
        }
        if (!row.IsNullOrMissing("MaxDrivers"))
        {
            entity.MaxDrivers = row.Field<Int32>("MaxDrivers");
        }
        if (!row.IsNullOrMissing("MaxVehicles"))
        {
            entity.MaxVehicles = row.Field<Int32>("MaxVehicles");
        }
        return entity;
    }


    /// <summary>
    /// Maps a county row with the same guarded pattern; the two allowance columns are integers cast
    /// to AllowanceType, matching the ZIP code rows and the int casts in UpdateCounty.
    /// </summary>
    private CountyDetails BuildCounty(DataRow row)
    {
        CountyDetails entity = new();
        if (!row.IsNullOrMissing("CountyId"))
        {
            entity.CountyId = row.Field<Int32>("CountyId");
        }
        if (!row.IsNullOrMissing("ProgramId"))
        {
            entity.ProgramId = row.Field<Int32>("ProgramId");
        }
        if (!row.IsNullOrMissing("CountyName"))
        {
            entity.CountyName = row.Field<String>("CountyName") ?? string.Empty;
        }
        if (!row.IsNullOrMissing("AllowLiability"))
        {
            entity.AllowLiability = (AllowanceType)row.Field<Int32>("AllowLiability");
        }
        if (!row.IsNullOrMissing("AllowPhysicalDamage"))
        {
            entity.AllowPhysicalDamage = (AllowanceType)row.Field<Int32>("AllowPhysicalDamage");
        }
        if (!row.IsNullOrMissing("MinimumMileageLiability"))
        {
            entity.MinimumMileageLiability = row.Field<Int32>("MinimumMileageLiability");
        }
        if (!row.IsNullOrMissing("MinimumMileageFullCoverage"))
        {
            entity.MinimumMileageFullCoverage = row.Field<Int32>("MinimumMileageFullCoverage");
        }
        if (!row.IsNullOrMissing("ExcessVehicles"))
        {
            entity.ExcessVehicles = row.Field<Int32>("ExcessVehicles");
        }
        if (!row.IsNullOrMissing("DateAdded"))
        {
            entity.DateAdded = row.Field<DateTimeOffset>("DateAdded");
        }
        if (!row.IsNullOrMissing("LastModified"))
        {
            entity.LastModified = row.Field<DateTimeOffset>("LastModified");
        }
        if (!row.IsNullOrMissing("IsDeleted"))
        {
            entity.IsDeleted = row.Field<Boolean>("IsDeleted");
        }
        if (!row.IsNullOrMissing("MaxDrivers"))
        {
            entity.MaxDrivers = row.Field<Int32>("MaxDrivers");
        }
        if (!row.IsNullOrMissing("MaxVehicles"))
        {
            entity.MaxVehicles = row.Field<Int32>("MaxVehicles");
        }
        if (!row.IsNullOrMissing("MinimumMileageForeignLicense"))
        {
            entity.MinimumMileageForeignLicense = row.Field<Int32>("MinimumMileageForeignLicense");
        }
        return entity;
    }


    /// <summary>
    /// For programId 42 the key suffix is "GetProgramDetails(42)"; a hit returns the cached entity
    /// without calling the provider.
    /// </summary>
    public ProgramDetails? GetProgramDetails(int programId)
    {
        string keySuffix = $"GetProgramDetails({programId})";
        var details = FromCache<ProgramDetails>(keySuffix);
        if (details != null)
        {
            return details;
        }

        var programDetails = _provider.GetProgramDetails(programId);
        if (programDetails.IsNullOrEmpty())
        {
            return null;
        }

        // Only the first row is mapped; any further rows the provider returns are ignored.
        details = BuildProgramDetails(programDetails.Rows[0]);
        ToCache(keySuffix, details);
        return details;
    }

    /// <summary>
    /// Works like GetProgramDetails but keyed on the ZIP code id and mapped with the ZIP code
    /// builder.
    /// </summary>
    public ZipCodeDetails? GetZipCodeDetails(int zipCodeId)
    {
        string keySuffix = $"GetZipCodeDetails({zipCodeId})";
        var details = FromCache<ZipCodeDetails>(keySuffix);
        if (details != null)
        {
            return details;
        }
        var programDetails = _provider.GetZipCodeDetails(zipCodeId);
        if (programDetails.IsNullOrEmpty())
        {
            return null;
        }
        details = BuildZipCodeDetails(programDetails.Rows[0]);
        if (details == null)
        {
            return null;
        }
        ToCache(keySuffix, details);
        return details;
    }

    public List<ZipCodeDetails> GetCountyZipCodes(int countyId)
    {
        string keySuffix = $"GetCountyZipCodes({countyId})";
        var details = FromCache<List<ZipCodeDetails>>(keySuffix);
        // A cached list is used only when it has items; an empty list never reaches the cache
        // here, so a county with no ZIP codes queries the provider on every call.
        if (!details.IsNullOrEmpty())
        {
            return details;
        }

        var dataTable = _provider.GetZipCodesByCountyId(countyId);
        if (dataTable.IsNullOrEmpty())  
        {
            return new List<ZipCodeDetails>();
        }

        // Every row in the table becomes one entity, in the order the provider returned them.
        details = dataTable.AsEnumerable().Select(BuildZipCodeDetails).ToList()!;
        if (details.IsNullOrEmpty())
        {
            return new List<ZipCodeDetails>();
        }
        ToCache(keySuffix, details);
        return details;
    }

    public void UpdateProgramDetails(ProgramDetails programDetails)
    {
        // The cache is cleared before the write and again after it, so a read that runs between
        // the two cannot keep stale rows.
        RemoveAll();
        _provider.UpdateProgramDetails(
            programId: programDetails.ProgramId,
            isEnabled: programDetails.IsEnabled,
            allowLiability: programDetails.AllowLiability,
            allowPhysicalDamage: programDetails.AllowPhysicalDamage,
            minimumMileageLiability: programDetails.MinimumMileageLiability,
            minimumMileageFullCoverage: programDetails.MinimumMileageFullCoverage,
            excessVehicles: programDetails.ExcessVehicles,
            mileageForeign: programDetails.MinimumMileageForeignLicense,
            maxDrivers: programDetails.MaxDrivers,
            maxVehicles: programDetails.MaxVehicles
        );
        RemoveAll();

    }

    /// <summary>
    /// Unlike GetCountyZipCodes, any non-null cached list is returned, and the list is stored with
    /// an extra cache argument of 15 that the single-entity reads do not pass.
    /// </summary>
    public List<CountyDetails> GetCountiesByProgram(int programId)
    {
        string keySuffix = $"GetCountiesByProgram({programId})";
        var details = FromCache<List<CountyDetails>>(keySuffix);
        if (details != null)
        {
            return details;
        }

        var dataTable = _provider.GetCountiesByProgram(programId);
        if (dataTable.IsNullOrEmpty())
        {
            return new List<CountyDetails>();
        }

        details = dataTable.AsEnumerable().Select(BuildCounty).ToList()!;
        ToCache(keySuffix, details, 15);
        return details;
    }

    /// <summary>
    /// Looks up one county by id, mapping only the first row of the provider result.
    /// </summary>
    public CountyDetails? GetCountyById(int countyId)
    {
        string keySuffix = $"GetCountyById({countyId})";
        var details = FromCache<CountyDetails>(keySuffix);
        if (details != null)
        {
            return details;
        }

        var dataTable = _provider.GetCountyById(countyId);
        if (dataTable.IsNullOrEmpty())
        {
            return null;
        }

        details = BuildCounty(dataTable.Rows[0]);
        ToCache(keySuffix, details);
        return details;
    }

    /// <summary>
    /// The enum fields are cast back to int for the provider, the reverse of the cast in
    /// BuildCounty.
    /// </summary>
    public void UpdateCounty(CountyDetails county)
    {
        RemoveAll();
        _provider.UpdateCounty(
            countyId: county.CountyId,
            allowLiability: (int)county.AllowLiability,
            allowPhysicalDamage: (int)county.AllowPhysicalDamage,
            minimumMileageLiability: county.MinimumMileageLiability,
            minimumMileageFullCoverage: county.MinimumMileageFullCoverage,
            excessVehicles: county.ExcessVehicles,
            minimumMileageForeignLicense: county.MinimumMileageForeignLicense,
            maxDrivers: county.MaxDrivers,
            maxVehicles: county.MaxVehicles
        );
        RemoveAll();
    }

    /// <summary>
    /// Mirrors UpdateCounty for one ZIP code row, again casting the two AllowanceType fields to
    /// int.
    /// </summary>
    public void UpdateZipCode(ZipCodeDetails zip)
    {

        RemoveAll();
        _provider.UpdateZipCode(
            zipCodeId: zip.ZipCodeId,
            allowLiability: (int)zip.AllowLiability,
            allowPhysicalDamage: (int)zip.AllowPhysicalDamage,
            minMileageLiability: zip.MinimumMileageLiability,
            minMileageFullCoverage: zip.MinimumMileageFullCoverage,
            minMileageForeignLicense: zip.MinimumMileageForeignLicense,
            excessVehicles: zip.ExcessVehicles,
            maxDrivers: zip.MaxDrivers,
            maxVehicles: zip.MaxVehicles
        );
        RemoveAll();

    }

    /// <summary>
    /// Applies one set of values to many counties in a single provider call; the enum fields are
    /// cast to int?, so a null on the model stays null in the call.
    /// </summary>
    public void BulkEditCounties(BulkEditModel model)
    {
        RemoveAll();
        // The county id list is turned into a DataTable because the provider takes the ids as a
        // table argument named countyIdValues.
        var dataTable = ListHelper.ToBasicDataTable(model.CountyIds);
        _provider.BulkEditCounties(
            countyIdValues: dataTable,
            allowLiability: (int?)model.AllowLiability,
            allowPhysicalDamage: (int?)model.AllowPhysicalDamage,
            minimumMileageLiability: model.MinimumMileageLiability,
            minimumMileageFullCoverage: model.MinimumMileageFullCoverage,
            minimumMileageForeignLicense: model.MinimumMileageForeignLicense,
            excessVehicles: model.ExcessVehicles,
            maxDrivers: model.MaxDrivers,
            maxVehicles: model.MaxVehicles,
            resetZipCodes: model.DefaultZipCodes
        );
        RemoveAll();

    }

    /// <summary>
    /// Looks up a ZIP code's settings within one program by the ZIP code text rather than its id.
    /// </summary>
    public ZipCodeDetails? GetDetailsByProgramAndZipCde(int programId, string zipCode)
    {
        // The key spells the method name in full, so programId 7 and zipCode "12345" give
        // "GetDetailsByProgramAndZipCode(7,12345)"; the zip string goes into the key unchanged.
        string keySuffix = $"GetDetailsByProgramAndZipCode({programId},{zipCode})";
        var details = FromCache<ZipCodeDetails>(keySuffix);
        if (details != null)
        {
            return details;
        }
        // The provider method names zip before program, but it is called with programId first.
        var dataTable = _provider.GetDetailsByZipAndProgram(programId, zipCode);
        if (dataTable.IsNullOrEmpty())
        {
            return null;
        }
        details = BuildZipCodeDetails(dataTable.Rows[0]);
        ToCache(keySuffix, details);
        return details;
    }
}

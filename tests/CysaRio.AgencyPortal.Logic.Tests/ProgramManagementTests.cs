/*
 * Runs ProgramManagementService over SQL with no cache, so each read reaches the database. It
 * checks program details, county saves and bulk edits, and looking up a ZIP code by program.
 * NewCounty inserts rows directly with OUTPUT INSERTED to get their ids, under a program id no
 * other test uses, so lists by program hold only this test's rows.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class ProgramManagementTests
{
    private readonly ProgramManagementService service = new(NullLogger<ProgramManagementService>.Instance,
        new ProgramManagementPersistence(new NullCacheProvider(), new ProgramManagementProvider(TestSettings.SqlConnection)));

    /// <summary>
    /// A program of the test's own with one county, and that county's one ZIP code with an override.
    /// </summary>
    private static (int Program, int County, int ZipCodeId, string Zip) NewCounty()
    {
        int program = Db.UniqueId();
        // A unique ZIP string, so a lookup by program and ZIP can only find this test's row.
        string zip = TestSettings.Unique("z");
        int county = Db.Insert("INSERT INTO [Portal].[Counties] ([ProgramId], [CountyName]) OUTPUT INSERTED.[CountyId] VALUES (@Program, 'Orange')", ("@Program", program));
        // The ZIP code starts with MaxDrivers 2; the bulk edit and the lookup test both check this
        // value.
        int zipCodeId = Db.Insert("INSERT INTO [Portal].[CountyZipCodes] ([CountyId], [ZipCode], [City], [MaxDrivers]) OUTPUT INSERTED.[ZipCodeId] VALUES (@County, @Zip, 'Irvine', 2)",
            ("@County", county), ("@Zip", zip));
        return (program, county, zipCodeId, zip);
    }

    [Fact]
    public void ProgramDetailsAreSavedAndReadBack()
    {
        int program = Db.UniqueId();
        // AllowLiability is never set here, yet it reads back true.
        var details = new ProgramDetails { ProgramId = program, AllowPhysicalDamage = false, MinimumMileageLiability = 100, MaxDrivers = 4, ExcessVehicles = 0 };

        Assert.False(service.SaveProgramDetails(new ServiceRequest<ProgramDetails>(details)).HasErrors);

        var read = service.GetProgramDetails(new ServiceRequest<int>(program)).ResponseData;
        Assert.Equal((true, false, 100, 4, 0), (read.AllowLiability, read.AllowPhysicalDamage, read.MinimumMileageLiability, read.MaxDrivers, read.ExcessVehicles));
        // Program 1 is read from data that is already in the database, not from anything this test
        // saved.
        Assert.Equal("California Private Passenger Auto", service.GetProgramDetails(new ServiceRequest<int>(1)).ResponseData.ProgramName);
    }

    [Fact]
    public void ASavedCountyKeepsWhatABulkEditLeavesNullAndItsZipCodesAreReset()
    {
        var (program, county, zipCodeId, _) = NewCounty();
        int other = Db.Insert("INSERT INTO [Portal].[Counties] ([ProgramId], [CountyName]) OUTPUT INSERTED.[CountyId] VALUES (@Program, 'Kern')", ("@Program", program));
        var saved = service.GetCountyById(new ServiceRequest<int>(county)).ResponseData;
        (saved.AllowLiability, saved.MaxDrivers) = (AllowanceType.No, 3);
        Assert.False(service.SaveCounty(new ServiceRequest<CountyDetails>(saved)).HasErrors);

        // Liability and MaxDrivers are left null in the bulk model, and null fields do not
        // overwrite the counties' own values.
        var bulk = new BulkEditModel { AllowPhysicalDamage = AllowanceType.Yes, MaxVehicles = 4, DefaultZipCodes = true };
        bulk.CountyIds.AddRange([county, other]);
        Assert.False(service.BulkEditCounties(new ServiceRequest<BulkEditModel>(bulk)).HasErrors);

        var counties = service.GetCountiesByProgram(new ServiceRequest<int>(program)).ResponseData;
        // Kern comes before Orange, the reverse of insert order; Kern keeps (Inherit, 0) and
        // Orange keeps (No, 3) after the bulk edit.
        Assert.Equal([(AllowanceType.Inherit, 0), (AllowanceType.No, 3)], counties.Select(X => (X.AllowLiability, X.MaxDrivers)));
        // Both counties also end with ExcessVehicles -1, though the bulk model does not set it.
        Assert.All(counties, X => Assert.Equal((AllowanceType.Yes, 4, -1), (X.AllowPhysicalDamage, X.MaxVehicles, X.ExcessVehicles)));
        // DefaultZipCodes resets the county's ZIP code, so MaxDrivers goes from 2 to 0.
        Assert.Equal(0, service.GetZipCodeById(new ServiceRequest<int>(zipCodeId)).ResponseData.MaxDrivers);
    }

    [Fact]
    public void AZipCodeIsSavedAndFoundByProgramAndZip()
    {
        var (program, county, zipCodeId, zip) = NewCounty();
        var saved = service.GetZipCodesByCounty(new ServiceRequest<int>(county)).ResponseData.Single();
        (saved.AllowLiability, saved.MinimumMileageLiability) = (AllowanceType.No, 500);
        Assert.False(service.SaveZipCode(new ServiceRequest<ZipCodeDetails>(saved)).HasErrors);

        ZipCodeDetails Find(int programId) => service.GetDetailsByProgramAndZip(new ServiceRequest<GetDetailsByProgramAndZipRequest>(
            new GetDetailsByProgramAndZipRequest { ProgramId = programId, ZipCode = zip })).ResponseData;
        var found = Find(program);
        Assert.Equal((zipCodeId, "Irvine", AllowanceType.No, 500, 2), (found.ZipCodeId, found.City, found.AllowLiability, found.MinimumMileageLiability, found.MaxDrivers));
        // Program 1 does not own this ZIP code, so the lookup returns null rather than an error.
        Assert.Null(Find(1));
    }

    [Fact]
    public void AMissingCountyIsAnError()
    {
        // An id of int.MaxValue matches no county; the miss comes back as an error in the
        // response, with the id in its text.
        var response = service.GetCountyById(new ServiceRequest<int>(int.MaxValue));
        Assert.Equal($"County with ID {int.MaxValue} not found", response.GetFirstError());
    }
}

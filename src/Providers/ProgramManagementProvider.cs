/*
 * Reads and updates rating settings for programs, counties and zip codes, mostly with one stored
 * procedure per operation and one inline query for a zip lookup within a program. Read methods
 * return a DataTable filled from the command; write methods send every value as a named parameter
 * and return nothing. BulkEditCounties applies one set of optional values to many counties at once
 * by passing their ids as a table-valued parameter.
 */
using CysaRio.Helpers.Data;
using CysaRio.Quoting.Framework.Entities;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class ProgramManagementProvider : SqlDataHelper
    {
        public ProgramManagementProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Unlike the other providers, this overload does not store the string: ConnectionString
        /// stays as the constructor set it, and only the returned connection uses the argument.
        /// This class has no NewCommand override, so it never assigns Connection lazily.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            return new SqlConnection(connectionString);
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        public DataTable GetProgramDetails(int programId)
        {
            // As in the other by-id reads here, one Int key goes to one procedure and its result
            // set is returned as a DataTable.
            using (var command = NewSproc("[Portal].[GetProgramDetails]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                return FillTable(command);
            }
        }

        public DataTable GetZipCodeDetails(int zipCodeId)
        {
            using (var command = NewSproc("[Portal].[GetZipCodeById]"))
            {
                AddParameter(command, "@ZipCodeId", SqlDbType.Int, zipCodeId);
                return FillTable(command);
            }
        }

        public DataTable GetZipCodesByCountyId(int countyId)
        {
            using (var command = NewSproc("[Portal].[GetZipCodesByCounty]"))
            {
                AddParameter(command, "@CountyId", SqlDbType.Int, countyId);
                return FillTable(command);
            }
        }

        public void UpdateProgramDetails(int programId, bool isEnabled, bool allowLiability, bool allowPhysicalDamage,
                            int minimumMileageLiability, int minimumMileageFullCoverage, int excessVehicles,
                            int mileageForeign, int maxDrivers, int maxVehicles)
        {
            using (var command = NewSproc("[Portal].[UpdateProgramDetails]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@IsEnabled", SqlDbType.Bit, isEnabled);
                AddParameter(command, "@AllowLiability", SqlDbType.Bit, allowLiability);
                AddParameter(command, "@AllowPhysicalDamage", SqlDbType.Bit, allowPhysicalDamage);
                AddParameter(command, "@MinimumMileageLiability", SqlDbType.Int, minimumMileageLiability);
                AddParameter(command, "@MinimumMileageFullCoverage", SqlDbType.Int, minimumMileageFullCoverage);
                AddParameter(command, "@ExcessVehicles", SqlDbType.Int, excessVehicles);
                AddParameter(command, "@MinimumMileageForeignLicense", SqlDbType.Int, mileageForeign);
                AddParameter(command, "@MaxDrivers", SqlDbType.Int, maxDrivers);
                AddParameter(command, "@MaxVehicles", SqlDbType.Int, maxVehicles);
                ExecuteNonQuery(command);
            }
        }

        public DataTable GetCountiesByProgram(int programId)
        {
            using (var command = NewSproc("[Portal].[GetCountiesByProgram]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                return FillTable(command);
            }
        }

        public DataTable GetCountyById(int countyId)
        {
            using (var command = NewSproc("[Portal].[GetCountyById]"))
            {
                AddParameter(command, "@CountyId", SqlDbType.Int, countyId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Unlike UpdateProgramDetails, the allow flags here are ints sent as Int, so the procedure
        /// receives whatever integer the caller passes.
        /// </summary>
        public void UpdateCounty(int countyId, int allowLiability, int allowPhysicalDamage, int minimumMileageLiability,
                                 int minimumMileageFullCoverage, int excessVehicles, int minimumMileageForeignLicense,
                                 int maxDrivers, int maxVehicles)
        {
            using (var command = NewSproc("[Portal].[UpdateCounty]"))
            {
                AddParameter(command, "@CountyId", SqlDbType.Int, countyId);
                AddParameter(command, "@AllowLiability", SqlDbType.Int, allowLiability);
                AddParameter(command, "@AllowPhysicalDamage", SqlDbType.Int, allowPhysicalDamage);
                AddParameter(command, "@MinimumMileageLiability", SqlDbType.Int, minimumMileageLiability);
                AddParameter(command, "@MinimumMileageFullCoverage", SqlDbType.Int, minimumMileageFullCoverage);
                AddParameter(command, "@ExcessVehicles", SqlDbType.Int, excessVehicles);
                AddParameter(command, "@MinimumMileageForeignLicense", SqlDbType.Int, minimumMileageForeignLicense);
                AddParameter(command, "@MaxDrivers", SqlDbType.Int, maxDrivers);
                AddParameter(command, "@MaxVehicles", SqlDbType.Int, maxVehicles);
                ExecuteNonQuery(command);
            }
        }

        public void UpdateZipCode(int zipCodeId, int allowLiability, int allowPhysicalDamage,
                              int minMileageLiability, int minMileageFullCoverage,
                              int minMileageForeignLicense, int excessVehicles,
                              int maxDrivers, int maxVehicles)
        {
            using (var command = NewSproc("[Portal].[UpdateZipCodeConfiguration]"))
            {
                AddParameter(command, "@ZipCodeId", SqlDbType.Int, zipCodeId);
                AddParameter(command, "@AllowLiability", SqlDbType.Int, allowLiability);
                AddParameter(command, "@AllowPhysicalDamage", SqlDbType.Int, allowPhysicalDamage);
                AddParameter(command, "@MinimumMileageLiabilityOnly", SqlDbType.Int, minMileageLiability);
                AddParameter(command, "@MinimumMileageFullCoverage", SqlDbType.Int, minMileageFullCoverage);
                AddParameter(command, "@MinimumMileageForeignLicense", SqlDbType.Int, minMileageForeignLicense);
                AddParameter(command, "@ExcessVehicles", SqlDbType.Int, excessVehicles);
                AddParameter(command, "@MaxDrivers", SqlDbType.Int, maxDrivers);
                AddParameter(command, "@MaxVehicles", SqlDbType.Int, maxVehicles);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// countyIdValues carries the county ids as rows for the Portal.IntValuesTableType table
        /// type. A table-valued parameter backed by a DataTable maps columns by position, so the
        /// table's columns must line up with the type's. Each int? setting may be null, and
        /// resetZipCodes is always sent.
        /// </summary>
        public void BulkEditCounties(DataTable countyIdValues,
                      int? allowLiability,
                      int? allowPhysicalDamage,
                      int? minimumMileageLiability,
                      int? minimumMileageFullCoverage,
                      int? minimumMileageForeignLicense,
                      int? excessVehicles,
                      int? maxDrivers,
                      int? maxVehicles,
                      bool resetZipCodes)
        {
            using (var command = NewSproc("Portal.BulkEditCounties"))
            {
                // AddParameter takes only a name, a type and a value, so the structured parameter
                // is built here directly in order to also set TypeName, the server-side table
                // type.
                command.Parameters.Add(new SqlParameter("@tableValues", SqlDbType.Structured)
                {
                    TypeName = "Portal.IntValuesTableType",
                    Value = countyIdValues
                });

                ((DbParameter)AddParameter(command, "@allowLiability", SqlDbType.Int, allowLiability)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@allowPhysicalDamage", SqlDbType.Int, allowPhysicalDamage)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@minimumMileageLiability", SqlDbType.Int, minimumMileageLiability)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@minimumMileageFullCoverage", SqlDbType.Int, minimumMileageFullCoverage)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@minimumMileageForeignLicense", SqlDbType.Int, minimumMileageForeignLicense)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@excessVehicles", SqlDbType.Int, excessVehicles)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@maxDrivers", SqlDbType.Int, maxDrivers)).IsNullable = true;
                ((DbParameter)AddParameter(command, "@maxVehicles", SqlDbType.Int, maxVehicles)).IsNullable = true;

                // resetZipCodes is a plain bool, so it is added without the IsNullable cast used
                // for the optional settings above.
                AddParameter(command, "@resetZipCodes", SqlDbType.Bit, resetZipCodes);

                ExecuteNonQuery(command);
            }
        }

        public DataTable GetDetailsByZipAndProgram(int programId, string zipCode)
        {
            // SELECT CZC.* returns every CountyZipCodes column, so the shape of the result follows
            // that table. The join keeps only counties of the given program. A zip code that
            // appears under several of that program's counties returns one row per matching
            // CountyZipCodes row, and an unmatched zip returns an empty table.
            var query = @"SELECT CZC.* 
FROM [Portal].[CountyZipCodes] CZC 
JOIN [Portal].[Counties] C 
ON CZC.[CountyId] = C.[CountyId]
WHERE C.[ProgramId] = @ProgramId
AND   CZC.[ZipCode] = @ZipCode";

            using (var command = NewQuery(query))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@ZipCode", SqlDbType.VarChar, zipCode);

                return FillTable(command);
            }
        }

    }
}

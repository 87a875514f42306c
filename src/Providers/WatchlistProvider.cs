/*
 * Stores and queries the Portal.Watchlist table with inline, parameterised SQL on top of
 * SqlDataHelper. Deletion is soft: DeleteWatchlist sets IsDeleted to 1, and every select here
 * keeps only rows with IsDeleted = 0, while UpdateWatchlist has no such filter. DateAdded and
 * LastModified come from the database clock via GETUTCDATE. SearchWatchlist does substring
 * matching for listings. FindDriverMatches reports exact per-field matches as (WatchlistId,
 * FieldName, MatchType) rows, built only from the criteria the caller supplied.
 */
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class WatchlistProvider : SqlDataHelper
    {
        public WatchlistProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }
        /// <summary>
        /// Replaces the stored string, which later connections, including the lazy one in
        /// NewCommand, are built from.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(this.ConnectionString);
        }

        /// <summary>
        /// Unlike VehicleFirewallRuleProvider, a passed connection never replaces the stored one. A
        /// connection is created from ConnectionString only while none is stored, and the base
        /// still receives the original arguments.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (this.Connection == null)
            {
                this.Connection = NewConnection();
            }
            return base.NewCommand(text, connection, transaction);
        }


        /// <summary>
        /// Returns the new WatchlistId. dateOfBirth is bound as SqlDbType.Date, so only its date
        /// part reaches the column.
        /// </summary>
        public int InsertWatchlist(
            string firstName,
            string lastName,
            string middleName,
            string address,
            string driverLicenseNumber,
            DateTime? dateOfBirth,
            int reasonCodeId,
            string notes)
        {
            // New rows start with IsDeleted = 0 and identical DateAdded and LastModified values.
            // SCOPE_IDENTITY returns the identity made by this INSERT in this scope, so identities
            // created by triggers are not returned. The cast lets ExecuteScalar<int> read the
            // value.
            string sql = @"
                INSERT INTO [Portal].[Watchlist] 
                    ([FirstName], [LastName], [MiddleName], [Address], [DriverLicenseNumber], 
                     [DateOfBirth], [ReasonCodeId], [Notes], [DateAdded], [LastModified], [IsDeleted])
                VALUES 
                    (@FirstName, @LastName, @MiddleName, @Address, @DriverLicenseNumber, 
                     @DateOfBirth, @ReasonCodeId, @Notes, GETUTCDATE(), GETUTCDATE(), 0)
                SELECT CAST(SCOPE_IDENTITY() AS INT) AS WatchlistId";

            using (SqlCommand c = NewQuery(sql))
            {
                AddParameter(c, "@FirstName", SqlDbType.VarChar, firstName);
                AddParameter(c, "@LastName", SqlDbType.VarChar, lastName);
                AddParameter(c, "@MiddleName", SqlDbType.VarChar, middleName);
                AddParameter(c, "@Address", SqlDbType.VarChar, address);
                AddParameter(c, "@DriverLicenseNumber", SqlDbType.VarChar, driverLicenseNumber);
                AddParameter(c, "@DateOfBirth", SqlDbType.Date, dateOfBirth);
                AddParameter(c, "@ReasonCodeId", SqlDbType.Int, reasonCodeId);
                AddParameter(c, "@Notes", SqlDbType.VarChar, notes);

                return ExecuteScalar<int>(c);
            }
        }

        /// <summary>
        /// Overwrites every editable column and refreshes LastModified, leaving DateAdded and
        /// IsDeleted alone. The WHERE matches on the id only, so a soft-deleted row is updated too
        /// and stays hidden.
        /// </summary>
        public void UpdateWatchlist(
            int watchlistId,
            string firstName,
            string lastName,
            string middleName,
            string address,
            string driverLicenseNumber,
            DateTime? dateOfBirth,
            int reasonCodeId,
            string notes)
        {
            string sql = @"
                UPDATE [Portal].[Watchlist]
                SET 
                    [FirstName] = @FirstName,
                    [LastName] = @LastName,
                    [MiddleName] = @MiddleName,
                    [Address] = @Address,
                    [DriverLicenseNumber] = @DriverLicenseNumber,
                    [DateOfBirth] = @DateOfBirth,
                    [ReasonCodeId] = @ReasonCodeId,
                    [Notes] = @Notes,
                    [LastModified] = GETUTCDATE()
                WHERE [WatchlistId] = @WatchlistId";

            using (SqlCommand c = NewQuery(sql))
            {
                AddParameter(c, "@WatchlistId", SqlDbType.Int, watchlistId);
                AddParameter(c, "@FirstName", SqlDbType.VarChar, firstName);
                AddParameter(c, "@LastName", SqlDbType.VarChar, lastName);
                AddParameter(c, "@MiddleName", SqlDbType.VarChar, middleName);
                AddParameter(c, "@Address", SqlDbType.VarChar, address);
                AddParameter(c, "@DriverLicenseNumber", SqlDbType.VarChar, driverLicenseNumber);
                AddParameter(c, "@DateOfBirth", SqlDbType.Date, dateOfBirth);
                AddParameter(c, "@ReasonCodeId", SqlDbType.Int, reasonCodeId);
                AddParameter(c, "@Notes", SqlDbType.VarChar, notes);

                ExecuteNonQuery(c);
            }
        }

        /// <summary>
        /// Soft delete: the row stays in the table but drops out of every select here. A repeated
        /// call only moves LastModified forward.
        /// </summary>
        public void DeleteWatchlist(int watchlistId)
        {
            string sql = @"
                UPDATE [Portal].[Watchlist]
                SET [IsDeleted] = 1, [LastModified] = GETUTCDATE()
                WHERE [WatchlistId] = @WatchlistId";

            using (SqlCommand c = NewQuery(sql))
            {
                AddParameter(c, "@WatchlistId", SqlDbType.Int, watchlistId);
                ExecuteNonQuery(c);
            }
        }

        /// <summary>
        /// A soft-deleted id matches nothing, the same as an unknown id, so the IsDeleted column in
        /// any returned row is 0.
        /// </summary>
        public DataTable? SelectWatchlistById(int watchlistId)
        {
            string sql = @"
                SELECT 
                    [WatchlistId], [FirstName], [LastName], [MiddleName], [Address], 
                    [DriverLicenseNumber], [DateOfBirth], [ReasonCodeId], [Notes], 
                    [DateAdded], [LastModified], [IsDeleted]
                FROM [Portal].[Watchlist]
                WHERE [WatchlistId] = @WatchlistId AND [IsDeleted] = 0";

            using (SqlCommand c = NewQuery(sql))
            {
                AddParameter(c, "@WatchlistId", SqlDbType.Int, watchlistId);
                return FillTable(c);
            }
        }

        public DataTable? SelectAllWatchlist()
        {
            string sql = @"
                SELECT 
                    [WatchlistId], [FirstName], [LastName], [MiddleName], [Address], 
                    [DriverLicenseNumber], [DateOfBirth], [ReasonCodeId], [Notes], 
                    [DateAdded], [LastModified], [IsDeleted]
                FROM [Portal].[Watchlist]
                WHERE [IsDeleted] = 0
                ORDER BY [LastName], [FirstName]";

            using (SqlCommand c = NewQuery(sql))
            {
                return FillTable(c);
            }
        }

        /// <summary>
        /// Each non-blank argument adds one AND filter matched as a substring, so "ab" becomes
        /// "%ab%" and matches any value containing it. Null, empty or whitespace arguments are
        /// skipped, and when all three are skipped the result equals SelectAllWatchlist. Unlike
        /// FindDriverMatches, the inputs are not trimmed.
        /// </summary>
        public DataTable? SearchWatchlist(string driverLicenseNumber, string firstName, string lastName)
        {
            string sql = @"
                SELECT 
                    [WatchlistId], [FirstName], [LastName], [MiddleName], [Address], 
                    [DriverLicenseNumber], [DateOfBirth], [ReasonCodeId], [Notes], 
                    [DateAdded], [LastModified], [IsDeleted]
                FROM [Portal].[Watchlist]
                WHERE [IsDeleted] = 0";

            // The same IsNullOrWhiteSpace tests guard both these clauses and the parameter
            // bindings below, so every placeholder in the text gets a value. Changing one test
            // without the other leaves a placeholder unbound or a parameter unused.
            if (!string.IsNullOrWhiteSpace(driverLicenseNumber))
            {
                sql += " AND [DriverLicenseNumber] LIKE @DriverLicenseNumber";
            }
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                sql += " AND [FirstName] LIKE @FirstName";
            }
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                sql += " AND [LastName] LIKE @LastName";
            }

            // Appended after all the optional filters so that ORDER BY stays the final clause.
            sql += " ORDER BY [LastName], [FirstName]";

            using (SqlCommand c = NewQuery(sql))
            {
                if (!string.IsNullOrWhiteSpace(driverLicenseNumber))
                {
                    AddParameter(c, "@DriverLicenseNumber", SqlDbType.VarChar, $"%{driverLicenseNumber}%");
                }
                if (!string.IsNullOrWhiteSpace(firstName))
                {
                    AddParameter(c, "@FirstName", SqlDbType.VarChar, $"%{firstName}%");
                }
                if (!string.IsNullOrWhiteSpace(lastName))
                {
                    AddParameter(c, "@LastName", SqlDbType.VarChar, $"%{lastName}%");
                }

                return FillTable(c);
            }
        }

        /// <summary>
        /// Builds one SELECT per supplied criterion and joins them with UNION ALL, so a watchlist
        /// row matching on three fields comes back as three rows, each naming its field in
        /// FieldName. MatchType is always 'Exact'. Text inputs are trimmed and the date is reduced
        /// to its date part before binding, while stored values are compared as they are. Callers
        /// look up the rest of the row by WatchlistId.
        /// </summary>
        public DataTable? FindDriverMatches(
            string? driverLicenseNumber,
            string? firstName,
            string? lastName,
            DateTime? dateOfBirth,
            string? address,
            string? middleName = null)
        {
            var unionParts = new System.Collections.Generic.List<string>();

            if (!string.IsNullOrWhiteSpace(driverLicenseNumber))
            {
                unionParts.Add(@"
                    SELECT 
                        [WatchlistId],
                        'DriverLicenseNumber' AS [FieldName],
                        'Exact' AS [MatchType]
                    FROM [Portal].[Watchlist]
                    WHERE [IsDeleted] = 0 
                      AND [DriverLicenseNumber] = @DriverLicenseNumber");
            }

            if (dateOfBirth.HasValue)
            {
                unionParts.Add(@"
                    SELECT 
                        [WatchlistId],
                        'DateOfBirth' AS [FieldName],
                        'Exact' AS [MatchType]
                    FROM [Portal].[Watchlist]
                    WHERE [IsDeleted] = 0 
                      AND [DateOfBirth] = @DateOfBirth");
            }

            // A full-name match needs both names. The single-name branches below leave out rows
            // whose first and last name both match, so such a row is reported as FullName only,
            // not as FullName, LastName and FirstName; a row missing the other name is kept.
            if (!string.IsNullOrWhiteSpace(firstName) && !string.IsNullOrWhiteSpace(lastName))
            {
                unionParts.Add(@"
                    SELECT 
                        [WatchlistId],
                        'FullName' AS [FieldName],
                        'Exact' AS [MatchType]
                    FROM [Portal].[Watchlist]
                    WHERE [IsDeleted] = 0 
                      AND [FirstName] = @FirstName 
                      AND [LastName] = @LastName");
            }

            // The explicit [FirstName] IS NULL test is needed because, with a null first name, the
            // NOT(...) comparison is unknown in SQL and would drop the row. With first name "A"
            // and last name "B", a row (A, B) gives FullName only, (C, B) and (NULL, B) give
            // LastName, and (A, D) gives FirstName from the branch below.
            if (!string.IsNullOrWhiteSpace(lastName))
            {
                unionParts.Add(@"
                    SELECT 
                        [WatchlistId],
                        'LastName' AS [FieldName],
                        'Exact' AS [MatchType]
                    FROM [Portal].[Watchlist]
                    WHERE [IsDeleted] = 0 
                      AND [LastName] = @LastName
                      AND ([FirstName] IS NULL OR @FirstName = '' OR NOT ([FirstName] = @FirstName AND [LastName] = @LastName))");
            }

            // Mirrors the LastName branch with the roles swapped. @LastName is bound as empty when
            // no last name is given, which makes this filter pass every first-name match.
            if (!string.IsNullOrWhiteSpace(firstName))
            {
                unionParts.Add(@"
                    SELECT 
                        [WatchlistId],
                        'FirstName' AS [FieldName],
                        'Exact' AS [MatchType]
                    FROM [Portal].[Watchlist]
                    WHERE [IsDeleted] = 0 
                      AND [FirstName] = @FirstName
                      AND ([LastName] IS NULL OR @LastName = '' OR NOT ([FirstName] = @FirstName AND [LastName] = @LastName))");
            }

            // Compared for plain equality with the trimmed input; unlike SearchWatchlist, there is
            // no partial match here.
            if (!string.IsNullOrWhiteSpace(address))
            {
                unionParts.Add(@"
                    SELECT 
                        [WatchlistId],
                        'Address' AS [FieldName],
                        'Exact' AS [MatchType]
                    FROM [Portal].[Watchlist]
                    WHERE [IsDeleted] = 0 
                      AND [Address] = @Address");
            }

            // With no usable criterion, no query is run and an empty DataTable with no columns is
            // returned, so this path never yields null.
            if (unionParts.Count == 0)
                return new System.Data.DataTable();

            // Every branch selects the same three columns in the same order, which UNION ALL
            // requires. The result takes its column names from the first branch, and duplicates
            // are kept rather than merged.
            var sql = string.Join("\n\nUNION ALL\n\n", unionParts);

            using (var c = NewQuery(sql))
            {
                if (!string.IsNullOrWhiteSpace(driverLicenseNumber))
                {
                    // The branch above was chosen by IsNullOrWhiteSpace on the raw value, so the
                    // trimmed value bound here is never empty.
                    AddParameter(c, "@DriverLicenseNumber", SqlDbType.VarChar, driverLicenseNumber.Trim());
                }
                if (dateOfBirth.HasValue)
                {
                    // .Date drops any time of day, so only the calendar date is sent.
                    AddParameter(c, "@DateOfBirth", SqlDbType.Date, dateOfBirth.Value.Date);
                }
                if (!string.IsNullOrWhiteSpace(firstName))
                {
                    AddParameter(c, "@FirstName", SqlDbType.VarChar, firstName.Trim());
                }
                else if (!string.IsNullOrWhiteSpace(lastName))
                {
                    // Bound only so the NOT clause in the LastName branch has a value; that branch
                    // lets every row through when it is empty.
                    AddParameter(c, "@FirstName", SqlDbType.VarChar, string.Empty);
                }
                if (!string.IsNullOrWhiteSpace(lastName))
                {
                    AddParameter(c, "@LastName", SqlDbType.VarChar, lastName.Trim());
                }
                else if (!string.IsNullOrWhiteSpace(firstName))
                {
                    // Mirrors the @FirstName case above: both name parameters are bound whenever
                    // at least one name is given. Neither is bound when both are blank, because
                    // then no branch that references them exists.
                    AddParameter(c, "@LastName", SqlDbType.VarChar, string.Empty);
                }
                if (!string.IsNullOrWhiteSpace(address))
                {
                    AddParameter(c, "@Address", SqlDbType.VarChar, address.Trim());
                }

                return FillTable(c);
            }
        }


    }
}

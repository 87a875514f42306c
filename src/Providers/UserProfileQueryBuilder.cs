/*
 * Lazily builds the SQL text that stamps a user's LastLogin with the current UTC time and returns
 * the updated columns through an OUTPUT clause. The text is cached in a static field shared by
 * every instance, so later calls return it without rebuilding.
 */
using System.Text;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    internal class UserProfileQueryBuilder
    {
        private static string LoginApplicationUserQuery = string.Empty;

        public virtual string LoginApplicationUser()
        {
            // An empty cache means the text has not been built yet. Concurrent first calls may
            // each build it, but they store identical text.
            if (!string.IsNullOrWhiteSpace(LoginApplicationUserQuery))
            {
                return LoginApplicationUserQuery;
            }

            StringBuilder sqlQuery = new StringBuilder();

            sqlQuery.AppendLine("UPDATE     Portal.ApplicationUsers");
            sqlQuery.AppendLine("SET        LastLogin = GETUTCDATE()");
            sqlQuery.AppendLine("OUTPUT     Inserted.UserId");
            sqlQuery.AppendLine("            , Inserted.ContactId");
            sqlQuery.AppendLine("            , Inserted.RoleId");
            sqlQuery.AppendLine("            , Inserted.Email");
            sqlQuery.AppendLine("            , Inserted.IsEnabled");
            sqlQuery.AppendLine("            , Inserted.IsDeleted");
            sqlQuery.AppendLine("            , Inserted.DisplayName");
            sqlQuery.AppendLine("            , Inserted.TwoFactorEnabled");
            sqlQuery.AppendLine("            , Inserted.CellPhone");
            sqlQuery.AppendLine("            , Inserted.LastLogin");
            sqlQuery.AppendLine("            , Inserted.DateAdded");
            sqlQuery.AppendLine("            , Inserted.LastModified");
            sqlQuery.AppendLine("            , Inserted.Login");
            sqlQuery.AppendLine("            , Inserted.ClientId");
            sqlQuery.AppendLine("            , Inserted.ResetRequired");
            // The caller must supply @Email. Only enabled, non-deleted users match, so an unknown,
            // disabled or deleted account yields no output rows, and every matching row is
            // updated.
            sqlQuery.AppendLine("WHERE      [Email] = @Email");
            sqlQuery.AppendLine("AND        IsDeleted = 0");
            sqlQuery.AppendLine("AND        IsEnabled = 1");
            sqlQuery.AppendLine(";");

            LoginApplicationUserQuery = sqlQuery.ToString();
            return LoginApplicationUserQuery;
        }
    }
}

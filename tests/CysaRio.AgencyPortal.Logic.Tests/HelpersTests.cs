/*
 * Checks three helpers that need no outside state: the address hash's normalising, turning a list
 * into a one-column DataTable, and role checks over a principal's role claims.
 */
using System.Security.Claims;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Helpers;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class HelpersTests
{
    [Fact]
    public void AddressHashIgnoresCaseAndSpacesButNotAChangedPart()
    {
        string hash = AddressHasher.ComputeAddressHash("1 Main St", null, "Denver", "CO", "80202");

        // Surrounding spaces and letter case are ignored, and a null second line hashes the same
        // as an empty one.
        Assert.Equal(hash, AddressHasher.ComputeAddressHash(" 1 MAIN ST ", "", "denver ", "co", "80202"));
        Assert.NotEqual(hash, AddressHasher.ComputeAddressHash("1 Main St", null, "Denver", "CO", "80203"));
        // Moving the street from the first line to the second changes the hash, so each part keeps
        // its own position in what is hashed.
        Assert.NotEqual(hash, AddressHasher.ComputeAddressHash("", "1 Main St", "Denver", "CO", "80202"));
    }

    [Fact]
    public void ToBasicDataTableMakesOneValueColumn()
    {
        var ints = new List<int> { 3, 5 }.ToBasicDataTable();
        Assert.Equal("Value", ints.Columns[0].ColumnName);
        Assert.Equal(typeof(int), ints.Columns[0].DataType);
        // For the value type int, the column refuses nulls.
        Assert.False(ints.Columns[0].AllowDBNull);
        Assert.Equal(new[] { 3, 5 }, ints.Rows.Cast<System.Data.DataRow>().Select(X => (int)X[0]));

        var strings = new List<string> { "a", null }.ToBasicDataTable();
        // For string the column accepts nulls, and a null item is stored as DBNull.Value.
        Assert.True(strings.Columns[0].AllowDBNull);
        Assert.Equal(DBNull.Value, strings.Rows[1][0]);

        Assert.Throws<ArgumentNullException>(() => ((List<int>)null).ToBasicDataTable());
    }

    [Fact]
    public void RoleChecksReadTheRoleClaims()
    {
        // Each role becomes a Role claim; giving an authentication type makes the identity
        // authenticated.
        ClaimsPrincipal User(params string[] roles) =>
            new ClaimsPrincipal(new ClaimsIdentity(roles.Select(X => new Claim(ClaimTypes.Role, X)), "test"));

        // Roles are matched against numeric claim strings; holding one matching claim among
        // several is enough.
        Assert.True(User("4", "8").IsInRole(PortalRole.Underwriter));
        Assert.False(User("4").IsInRole(PortalRole.Manager));
        // A value the enum does not define throws instead of returning false.
        Assert.Throws<ArgumentOutOfRangeException>(() => User("4").IsInRole((PortalRole)6));

        Assert.True(User("2").IsAdmin());
        Assert.False(User("4", "1").IsAdmin());
        // A claim of "admin" does not count, so IsAdmin does not match the text of a role name.
        Assert.False(User("admin").IsAdmin());
    }
}

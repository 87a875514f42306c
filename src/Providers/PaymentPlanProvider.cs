/*
 * Writes payment-plan settings for a program. UpdatePaymentPlan and SetPlanStatus run
 * parameterized UPDATE statements against [Portal].[ProgramPaymentPlans], and SetDefault passes
 * the choice of a default plan to a stored procedure. Every write goes through NewQuery or
 * NewSproc, which reach the NewCommand override below, so a connection is assigned lazily before
 * the first command is built. Each method runs one statement and returns nothing, so a key that
 * matches no row changes nothing and raises no error here.
 */
using Microsoft.Data.SqlClient;
using CysaRio.Quoting.Framework.Providers;
using System.Data;
using System.Data.Common;

namespace CysaRio.AgencyPortal.Logic.Providers
{
  public class PaymentPlanProvider : CatalogProvider
  {
    public PaymentPlanProvider(string connectionString) : base(connectionString)
    {
    }

    public override SqlConnection NewConnection(string connectionString)
    {
      // Storing the string first means later parameterless NewConnection calls use it too,
      // including the lazy one in NewCommand.
      this.ConnectionString = connectionString;

      return NewConnection();
    }

    public override SqlConnection NewConnection() 
    { 
      // A new connection object is built on each call from the current ConnectionString; it is not
      // opened here.
      return new SqlConnection(this.ConnectionString); 
    }

    protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
    {
      // Connection is filled only when nothing is assigned yet, so an existing connection is kept;
      // the connection and transaction arguments go to the base unchanged.
      if (this.Connection == null)
      {
        this.Connection = NewConnection();
      }

      return base.NewCommand(text, connection, transaction);
    }

    public void UpdatePaymentPlan(int Id, int paymentPlanListId, int diamondId, string description, bool allowLiability, bool allowPhyscialDamage, 
                                  bool allowNewBusiness, bool allowRealTimeRate, bool allowPayplanChange)
    {
      // LastModified is stamped by the server in UTC, so the caller supplies no timestamp; every
      // other column is bound as a parameter.
      var query = "UPDATE [Portal].[ProgramPaymentPlans] SET [LastModified] = GETUTCDATE(), [PaymentPlanListId] = @PaymentPlanListId, ";
      query += " [DiamondId] = @DiamondId, [Description] = @Description, [AllowLiability] = @AllowLiability, [AllowPhysicalDamage] = @AllowPhysicalDamage, ";
      query += " [AllowNewBusiness] = @AllowNewBusiness, [AllowRealTimeRate] = @AllowRealTimeRate, [AllowPayplanChange] = @AllowPayplanChange";
      // The row is chosen by ProgramPaymentPlanListId, which receives the Id argument;
      // PaymentPlanListId is a column being set, not the key.
      query += " WHERE [ProgramPaymentPlanListId] = @ProgramPaymentPlanListId";

      using (var command = NewQuery(query))
      {
        this.AddParameter(command, "@ProgramPaymentPlanListId", SqlDbType.Int, Id);
        this.AddParameter(command, "@PaymentPlanListId", SqlDbType.Int, paymentPlanListId);
        this.AddParameter(command, "@DiamondId", SqlDbType.Int, diamondId);
        this.AddParameter(command, "@Description", SqlDbType.VarChar, description);
        this.AddParameter(command, "@AllowLiability", SqlDbType.Bit, allowLiability);
        this.AddParameter(command, "@AllowPhysicalDamage", SqlDbType.Bit, allowPhyscialDamage);
        this.AddParameter(command, "@AllowNewBusiness", SqlDbType.Bit, allowNewBusiness);
        this.AddParameter(command, "@AllowRealTimeRate", SqlDbType.Bit, allowRealTimeRate);
        this.AddParameter(command, "@AllowPayplanChange", SqlDbType.Bit, allowPayplanChange);

        this.ExecuteNonQuery(command);
      }
    }

    public void SetPlanStatus(int programPaymentPlanListId, bool isEnabled)
    {
      // Only IsEnabled and LastModified change; the row's other plan settings are left as they
      // are.
      var query  = "UPDATE [Portal].[ProgramPaymentPlans] SET [LastModified] = GETUTCDATE(), [IsEnabled] = @IsEnabled";
          query += " WHERE [ProgramPaymentPlanListId] = @ProgramPaymentPlanListId";

        using (var command = NewQuery(query))
        {
            this.AddParameter(command, "@ProgramPaymentPlanListId", SqlDbType.Int, programPaymentPlanListId);
            this.AddParameter(command, "@IsEnabled", SqlDbType.Bit, isEnabled);

            this.ExecuteNonQuery(command);
        }

    }

    public void SetDefault(int programId, int programVersionId, int term, int PaymentPlanListId)
    {
       using (var command = NewSproc("[Portal].[SetDefaultPaymentPlan]"))
       {

        this.AddParameter(command, "@PaymentPlanListId", SqlDbType.Int, PaymentPlanListId);
        this.AddParameter(command, "@ProgramVersionId", SqlDbType.Int, programVersionId);
        this.AddParameter(command, "@Term", SqlDbType.Int, term);
        this.AddParameter(command, "@ProgramId", SqlDbType.Int, programId);

        this.ExecuteNonQuery(command);

       }
    }
  }
}

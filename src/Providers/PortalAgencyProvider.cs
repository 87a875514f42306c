/*
 * Decides which agents may view a policy, take over a quote or list an office by comparing
 * positions in an agency, franchise and office hierarchy in SQL Server. Each method sends one
 * inline batch. A literal admin code short-circuits to full access; otherwise the viewer's
 * producer code is resolved to agent rows and their office, franchise and agency, and the target
 * office is resolved to its own chain. The viewer agency's site settings pick the tier on which
 * both sides are compared, so turning on a setting widens access. The two Can methods return a
 * single bit, and GetViewableOffices returns the matching office rows.
 */
using CysaRio.Quoting.Framework.Providers;
using Microsoft.Data.SqlClient;
using System;
using System.Data;


namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class PortalAgencyProvider(string connectionString) : AgencyProvider(connectionString)
    {
        #region Member Methods

        /// <summary>
        /// Returns true when requestingCode may view a policy produced under ownerCode. Example:
        /// the viewer is in office 10, franchise 3, agency 1, and the policy code resolves to
        /// office 20, franchise 4, agency 1. With related franchises on, both CASEs yield agency
        /// ids, 1 = 1, so access is granted. With only related offices on, 3 vs 4 is denied. With
        /// neither setting, or no settings row, 10 vs 20 is denied.
        /// </summary>
        public bool CanAgentView(string requestingCode, string ownerCode)
        {
            // Each later raw-string segment starts with an empty line, so the joined batch keeps a
            // line break at every seam; without it, a -- comment ending one segment would run into
            // the next segment's first line.
            const string sql =
                """
                DECLARE @CanView BIT = 0;
                
                IF @ViewerCode = 'X999'                 -- admin sentinel: no agent row exists
                    SET @CanView = 1;
                """ +
                """
                
                ELSE IF @PolicyProducerCode IS NOT NULL AND LEN(@PolicyProducerCode) > 0
                BEGIN
                    /* One EXISTS, evaluated across every (viewer agent x producing office)
                       pairing the two codes resolve to. Any single qualifying pair grants.
                
                       Both CASE expressions below test the SAME conditions in the SAME order,
                       so they always select ids from the same tier of the hierarchy - which is
                       what makes the single equality at the bottom a valid scope comparison.  */
                    IF EXISTS
                    (
                        SELECT 1
                        FROM        Portal.InsuranceAgents      A
                        
                        -- viewer's own hierarchy
                        JOIN        Portal.InsuranceOffices     VO  ON A.OfficeId     = VO.OfficeId
                        JOIN        Portal.InsuranceFranchises  VF  ON VO.FranchiseId = VF.FranchiseId
                        JOIN        Portal.InsuranceAgencies    VAG ON VF.AgencyId    = VAG.AgencyId
                        LEFT JOIN   Portal.AgencySiteSettings   SS  ON VAG.AgencyId   = SS.AgencyId
                        
                        -- every office carrying the policy's producer code (code is not unique)
                        JOIN        Portal.InsuranceOffices     PO  ON PO.OfficeCode  = @PolicyProducerCode
                        JOIN        Portal.InsuranceFranchises  PF  ON PO.FranchiseId = PF.FranchiseId
                        JOIN        Portal.InsuranceAgencies    PAG ON PF.AgencyId    = PAG.AgencyId
                        
                        -- AI sure loves CROSS APPLY
                        CROSS APPLY (VALUES
                        (
                            CASE
                                WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedFranchises, 0) = 1 THEN VAG.AgencyId
                                WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedOffices,    0) = 1 THEN VF.FranchiseId
                                ELSE VO.OfficeId
                            END,
                            CASE
                                WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedFranchises, 0) = 1 THEN PAG.AgencyId
                                WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedOffices,    0) = 1 THEN PF.FranchiseId
                                ELSE PO.OfficeId
                            END
                        )) AS Scope (ViewerScopeId, PolicyScopeId)
                        
                        WHERE   A.ProducerCode      = @ViewerCode
                          AND   Scope.ViewerScopeId = Scope.PolicyScopeId
                    )
                        SET @CanView = 1;
                END
                """ +
                """
                
                SELECT @CanView AS CanView;
                """;




            // The settings row is joined only from the viewer's agency, so the policy side is
            // scoped by the viewer's settings. A missing row reads as 0 on every flag, which
            // leaves the office tier. An owner code that is NULL in SQL or empty skips the check,
            // and the result stays 0.
            using (var command = NewQuery(sql))
            {
                // The viewer code is matched against InsuranceAgents.ProducerCode and the owner
                // code against InsuranceOffices.OfficeCode. The owner code can match several
                // offices, and any one of them may grant.
                AddParameter(command, "@ViewerCode", SqlDbType.VarChar, requestingCode);
                AddParameter(command, "@PolicyProducerCode", SqlDbType.VarChar, ownerCode);

                // The batch always ends by selecting @CanView, which starts at 0, so a bit always
                // comes back; ?? 0 turns a null object from ExecuteScalar into false.
                return Convert.ToBoolean(ExecuteScalar(command) ?? 0);
            }

        }


        /// <summary>
        /// Returns the offices that requestingCode may work with, counting a NULL IsDeleted as not
        /// deleted. The viewer's own undeleted office always qualifies because each tier id equals
        /// itself. With related offices on, the other offices in the viewer's franchise are added;
        /// with related franchises on, every office under the viewer's agency is added. The admin
        /// code returns all undeleted offices.
        /// </summary>
        public DataTable GetViewableOffices(string requestingCode)
        {
            // @IsAdmin is computed once so the WHERE tests a variable. The candidate's chain
            // starts from O.FranchiseId because O is already the office being tested.
            const string sql =
                """
                DECLARE @IsAdmin BIT = CASE WHEN @ViewerCode = 'X999' THEN 1 ELSE 0 END;
                """ +
                """

                SELECT
                        O.OfficeId,
                        O.FranchiseId,
                        O.OfficeName,
                        O.OfficeCode,
                        O.[Status],
                        O.ContactName,
                        O.ContactEmail,
                        O.ContactPhone,
                        O.OfficeFax,
                        O.IsDefault
                FROM    Portal.InsuranceOffices O
                WHERE   ISNULL(O.IsDeleted, 0) = 0
                  AND   (
                            @IsAdmin = 1
                         OR EXISTS
                            (
                                /* EXISTS rather than a join, so an agent code that resolves to
                                   more than one row cannot duplicate an office in the list.   */
                                SELECT 1
                                FROM        Portal.InsuranceAgents      A

                                -- viewer's own hierarchy
                                JOIN        Portal.InsuranceOffices     VO  ON A.OfficeId     = VO.OfficeId
                                JOIN        Portal.InsuranceFranchises  VF  ON VO.FranchiseId = VF.FranchiseId
                                JOIN        Portal.InsuranceAgencies    VAG ON VF.AgencyId    = VAG.AgencyId
                                LEFT JOIN   Portal.AgencySiteSettings   SS  ON VAG.AgencyId   = SS.AgencyId

                                -- candidate office's hierarchy
                                JOIN        Portal.InsuranceFranchises  TF  ON O.FranchiseId  = TF.FranchiseId
                                JOIN        Portal.InsuranceAgencies    TAG ON TF.AgencyId    = TAG.AgencyId

                                /* Both CASE expressions test the SAME conditions in the SAME
                                   order, so they always draw ids from the same tier - which is
                                   what makes the single equality below a valid comparison, and
                                   replaces the OR-chained join that could not seek.           */
                                CROSS APPLY (VALUES
                                (
                                    CASE
                                        WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedFranchises, 0) = 1 THEN VAG.AgencyId
                                        WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedOffices,    0) = 1 THEN VF.FranchiseId
                                        ELSE VO.OfficeId
                                    END,
                                    CASE
                                        WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedFranchises, 0) = 1 THEN TAG.AgencyId
                                        WHEN ISNULL(SS.AgentsCanManagePoliciesFromRelatedOffices,    0) = 1 THEN TF.FranchiseId
                                        ELSE O.OfficeId
                                    END
                                )) AS Scope (ViewerScopeId, TargetScopeId)

                                WHERE   A.ProducerCode      = @ViewerCode
                                  AND   Scope.ViewerScopeId = Scope.TargetScopeId
                            )
                        )
                ORDER BY O.OfficeName, O.OfficeId
                OPTION (RECOMPILE);   -- admin vs agent are very different shapes; plan per call
                """;

            using (var command = NewQuery(sql))
            {
                // Only the viewer code is bound; rows come back ordered by office name, with
                // OfficeId keeping the order of equal names fixed.
                AddParameter(command, "@ViewerCode", SqlDbType.VarChar, requestingCode);
                return FillTable(command);
            }
        }





        /// <summary>
        /// This has the same shape as CanAgentView, but the scope is chosen by the quote-takeover
        /// settings. An agency can therefore allow viewing of related policies while limiting
        /// takeover to the agent's own office, or the reverse.
        /// </summary>
        public bool CanAgentTake(string requestingCode, string ownerCode)
        {
            // The parameter keeps the name @PolicyProducerCode though it holds the quote's
            // producer code; renaming it means changing both the SQL and the AddParameter call
            // below.
            const string sql =
                """
                DECLARE @CanTake BIT = 0;
                
                IF @ViewerCode = 'X999'                 -- admin sentinel: no agent row exists
                    SET @CanTake = 1;
                """ +
                """

                ELSE IF @PolicyProducerCode IS NOT NULL AND LEN(@PolicyProducerCode) > 0
                BEGIN
                    /* One EXISTS, evaluated across every (viewer agent x producing office)
                       pairing the two codes resolve to. Any single qualifying pair grants.

                       Both CASE expressions below test the SAME conditions in the SAME order,
                       so they always select ids from the same tier of the hierarchy - which is
                       what makes the single equality at the bottom a valid scope comparison.  */
                    IF EXISTS
                    (
                        SELECT 1
                        FROM        Portal.InsuranceAgents      A

                        -- viewer's own hierarchy
                        JOIN        Portal.InsuranceOffices     VO  ON A.OfficeId     = VO.OfficeId
                        JOIN        Portal.InsuranceFranchises  VF  ON VO.FranchiseId = VF.FranchiseId
                        JOIN        Portal.InsuranceAgencies    VAG ON VF.AgencyId    = VAG.AgencyId
                        LEFT JOIN   Portal.AgencySiteSettings   SS  ON VAG.AgencyId   = SS.AgencyId

                        -- every office carrying the quote's producer code (code is not unique)
                        JOIN        Portal.InsuranceOffices     PO  ON PO.OfficeCode  = @PolicyProducerCode
                        JOIN        Portal.InsuranceFranchises  PF  ON PO.FranchiseId = PF.FranchiseId
                        JOIN        Portal.InsuranceAgencies    PAG ON PF.AgencyId    = PAG.AgencyId

                        CROSS APPLY (VALUES
                        (
                            CASE
                                WHEN ISNULL(SS.AgentsCanTakeoverQuotesFromRelatedFranchises, 0) = 1 THEN VAG.AgencyId
                                WHEN ISNULL(SS.AgentsCanTakeoverQuotesFromRelatedOffices,   0) = 1 THEN VF.FranchiseId
                                ELSE VO.OfficeId
                            END,
                            CASE
                                WHEN ISNULL(SS.AgentsCanTakeoverQuotesFromRelatedFranchises, 0) = 1 THEN PAG.AgencyId
                                WHEN ISNULL(SS.AgentsCanTakeoverQuotesFromRelatedOffices,   0) = 1 THEN PF.FranchiseId
                                ELSE PO.OfficeId
                            END
                        )) AS Scope (ViewerScopeId, PolicyScopeId)

                        WHERE   A.ProducerCode      = @ViewerCode
                          AND   Scope.ViewerScopeId = Scope.PolicyScopeId
                    )
                        SET @CanTake = 1;
                END
                """ +
                """

                SELECT @CanTake AS CanTake;
                """;
            using (var command = NewQuery(sql))
            {
                AddParameter(command, "@ViewerCode", SqlDbType.VarChar, requestingCode);
                AddParameter(command, "@PolicyProducerCode", SqlDbType.VarChar, ownerCode);

                // As in CanAgentView, @CanTake starts at 0 and is always selected, so the result
                // is false unless the admin code or a matching scope pair sets it.
                return Convert.ToBoolean(ExecuteScalar(command) ?? 0);
            }
        }

        #endregion Member Methods
    }
}

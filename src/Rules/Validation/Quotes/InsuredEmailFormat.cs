/*
 * Checks each non-deleted insured's email against one case-insensitive pattern and records a
 * failure for every non-blank email that does not match. Returns the base rule's IsValid.
 */
using System.Text.RegularExpressions;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

/// <summary>
/// Validates the email format for all non-deleted insureds on the quote.
/// </summary>
public class InsuredEmailFormat(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    /// <summary>
    /// Static, so the pattern is built once and shared by every instance of this rule.
    /// </summary>
    protected static Regex ValidEmailRegex = CreateValidEmailRegex();

    public override string Key => "FC6B07D1-7C3D-48C1-8940-A71A42E22A3D";

    public override string RuleName => "Insured Email Format";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // When IsNullOrEmpty reports no insureds, the rule passes without recording anything.
        if (subject.Insureds.IsNullOrEmpty())
        {
            return true;
        }

        foreach (var insured in subject.Insureds.Where(i => !i.IsDeleted))
        {
            // Blank or whitespace-only emails are skipped, so a missing email never fails here.
            // Only a value that is present is matched.
            if (!string.IsNullOrWhiteSpace(insured.Email) && !ValidEmailRegex.IsMatch(insured.Email))
            {
                Fail($"The email address '{insured.Email}' for insured {insured.FirstName} {insured.LastName} is not in a valid format.", QuoteScope.Insured, insured.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }

    // Reference from https://emailregex.com/
    private static Regex CreateValidEmailRegex() => new ("^(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)+)(?<!\\.)@[a-z0-9][\\w\\.-]*[a-z0-9]\\.[a-z][a-z\\.]*[a-z]$", RegexOptions.IgnoreCase);
}

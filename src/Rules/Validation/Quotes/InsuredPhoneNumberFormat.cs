/*
 * Checks the home, cell and work phone numbers of every non-deleted insured. Each non-blank number
 * is checked separately by IsValidPhoneFormat, so one insured can record up to three failures. The
 * method returns the base rule's IsValid after the loop.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    /// <summary>
    /// Validates the format of phone numbers for all non-deleted insureds on the quote.
    /// </summary>
    public class InsuredPhoneNumberFormat(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
    {
        public override string Key => "0FFA70FD-E6EF-434B-8D01-E915268C058B";

        public override string RuleName => "Insured Phone Number Format";

        public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
        {
            if (subject.Insureds.IsNullOrEmpty())
            {
                return true;
            }

            foreach (var insured in subject.Insureds.Where(i => !i.IsDeleted))
            {
                if (!string.IsNullOrWhiteSpace(insured.HomePhone) && !IsValidPhoneFormat(insured.HomePhone))
                {
                    Fail($"Insured {insured.FirstName} {insured.LastName} has an invalid Home Phone number", QuoteScope.Insured, insured.Uuid ?? string.Empty, RuleName);
                }

                if (!string.IsNullOrWhiteSpace(insured.CellPhone) && !IsValidPhoneFormat(insured.CellPhone))
                {
                    Fail($"Insured {insured.FirstName} {insured.LastName} has an invalid Cell Phone number", QuoteScope.Insured, insured.Uuid ?? string.Empty, RuleName);
                }

                if (!string.IsNullOrWhiteSpace(insured.WorkPhone) && !IsValidPhoneFormat(insured.WorkPhone))
                {
                    Fail($"Insured {insured.FirstName} {insured.LastName} has an invalid Work Phone number", QuoteScope.Insured, insured.Uuid ?? string.Empty, RuleName);
                }
            }

            return IsValid;
        }

        /// <summary>
        /// Reduces the input to its digits and then applies length, leading-digit and area-code
        /// checks. For example, "(555) 123-4567" becomes "5551234567": it is 10 digits, starts with
        /// 5 and has area code 555, so it passes.
        /// </summary>
        protected bool IsValidPhoneFormat(string phoneNumber)
        {
            var cleanNumber = phoneNumber.RegexReplace(@"[^0-9]", "");

            // Only 10- or 11-digit results go on. Any other length, including an input with no
            // digits, is rejected.
            if (!cleanNumber.Length.Between(10, 11))
            {
                return false;
            }

            // An 11-digit number is accepted only with a leading 1, which is dropped so that the
            // later checks see 10 digits. For example, "1-911-555-0100" becomes "9115550100".
            if (cleanNumber.Length == 11 && cleanNumber[0] == '1')
            {
                // if the length is 11, it must start with 1, and we have to exclude it, otherwise, it is invalid
                cleanNumber = cleanNumber[1..];
            }
            else if (cleanNumber.Length == 11)
            {
                // if length is 11 but it doesn't start with 1, it is invalid
                return false;
            }

            // After the leading 1 is removed, the area code may not start with 0 or 1.
            if (cleanNumber.First().In('0', '1'))
            {
                return false;
            }

            // Check for common invalid area codes
            if (cleanNumber[..3].In("911", "411", "988", "999"))
            {
                return false;
            }
            return true;
        }
    }
}

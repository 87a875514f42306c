/*
 * Validates each active driver's license number against a set of regular expressions kept per
 * license state, and records a failure for each driver whose number matches none of them. Drivers
 * that are deleted or excluded, or that lack a license number or state, are skipped, and so are
 * states with no entry in StateLicensePatterns. StateLicensePatterns maps a state code to an array
 * built from the pattern constants. ExecuteValidation looks up the driver's state and passes that
 * array to MatchesAnyPattern, then keeps going after a failure so several drivers can be flagged
 * in one run.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System.Text.RegularExpressions;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class DriversLicenseFormat(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    //Basic Numeric Rules
    private const string firstOneNumber = "^[0-9]{1}";
    /// <summary>
    /// Each {m,n} quantifier is inclusive, and with the ^ and $ anchors the whole number must be
    /// digits of that length: oneToSixNumeric accepts "123" but not "1234567".
    /// </summary>
    private const string sixNumeric = "^[0-9]{6}$";
    private const string sevenNumeric = "^[0-9]{7}$";
    private const string eightNumeric = "^[0-9]{8}$";
    private const string nineNumeric = "^[0-9]{9}$";
    private const string tenNumeric = "^[0-9]{10}$";
    private const string elevenNumeric = "^[0-9]{11}$";
    private const string twelveNumeric = "^[0-9]{12}$";
    private const string SixteenNumeric = "^[0-9]{16}$";
    private const string oneToSixNumeric = "^[0-9]{1,6}$";
    private const string oneToSevenNumeric = "^[0-9]{1,7}$";
    private const string oneToEightNumeric = "^[0-9]{1,8}$";
    private const string oneToNineNumeric = "^[0-9]{1,9}$";
    private const string twoToEigthNumeric = "^[0-9]{2,8}$";
    private const string fourToTen = "^[0-9]{4,10}$";
    private const string sevenToNineNumeric = "^[0-9]{7,9}$";
    private const string eigthToNineNumeric = "^[0-9]{8,9}$";
    private const string nineToTen = "^[0-9]{9,10}$";
    /// <summary>
    /// Accepts 7, 8 or 9 digits, the same range as sevenToNineNumeric.
    /// </summary>
    private const string sevenToEightNumeric = "^[0-9]{7,9}$";
    private const string fiveToSevenNumeric = "^[0-9]{5,7}$";
    private const string thirteenToFourteenNumeric = "^[0-9]{13,14}$";

    //Basic Alpha Rules
    private const string twoAreAlpha = "^[A-Za-z]{2}$";
    /// <summary>
    /// Without anchors this matches any string that contains at least one letter anywhere, such as
    /// "12A4".
    /// </summary>
    private const string oneAlpha = "(.*[A-Za-z]){1}";

    //Combination Rules
    private const string oneAlphaPlusFour = "^.[0-9]{4}$";
    /// <summary>
    /// [A-Za-z]{1} is exactly one letter, so this matches "A1234567" but not "AB123456" or
    /// "A123456".
    /// </summary>
    private const string oneAlphaPlusSeven = "^[A-Za-z]{1}[0-9]{7}$";
    private const string oneAlphaPlusEight = "^[A-Za-z]{1}[0-9]{8}$";
    private const string oneAlphaPlusNine = "^[A-Za-z]{1}[0-9]{9}$";
    private const string oneAlphaPlusEleven = "^[A-Za-z]{1}[0-9]{11}$";
    private const string oneAlphaPlustwelve = "^[A-Za-z]{1}[0-9]{12}$";
    private const string oneAlphaPlusThirteen = "^[A-Za-z]{1}[0-9]{13}$";
    /// <summary>
    /// Letters or digits may follow the leading letter, so "AB12C3456" matches.
    /// </summary>
    private const string oneAlphaPlusEigthNumberOrAlpha = "^[A-Za-z]{1}[A-Za-z0-9]{8}$";
    private const string firstOneAlpha = "^[A-Za-z]{1}";
    private const string AlphaOrNumericOneTotwenty = "^[A-Za-z0-9]{1,20}$";

    //State Spacific Rules
    private const string alabama = "^[0-9]{1,9}$";
    /// <summary>
    /// Zero digits are allowed after the letter, so a lone "B" matches, as does "B12345678".
    /// </summary>
    private const string arizona = "^[A-Za-z]{1}[0-9]{0,8}$";
    private const string arizona1 = "^[A-Za-z]{1}[0-9]{4,7}$";
    /// <summary>
    /// The second character may be a letter or a digit, followed by 2 to 5 digits: "AB12" and
    /// "A912345" both match.
    /// </summary>
    private const string arizona2 = "^[A-Za-z]{1}[A-Za-z0-9]{1}[0-9]{2,5}$";
    private const string arizona3 = "^[0-9]{7,9}$";
    private const string connecticut = "^[0-9]{8,9}$";
    private const string colorado = "^[A-Za-z]{1}[A-Za-z0-9]{1}[0-9]{2,3}$";
    private const string delaware = "^[0-9]{1,7}$";
    private const string idaho = "^[A-Za-z]{2}[0-9]{6}[A-Za-z]{1}$";
    private const string iowa = "^[0-9]{3}[A-Za-z]{2}[0-9]{4}$";
    private const string maine = "^[0-9]{6,7}[A-Za-z]$";
    private const string maine2 = "^[0-9]{8}$";
    /// <summary>
    /// Six characters alternating letter and digit, such as "K1L2M3".
    /// </summary>
    private const string kansas = "^[A-Za-z]{1}[0-9]{1}[A-Za-z]{1}[0-9]{1}[A-Za-z]{1}[0-9]{1}$";
    private const string massachusetts = "^[A-Za-z0-9]{1}[0-9]{8}$";
    private const string massachusetts2 = "^[A-Za-z]{2}[0-9]{7}$";
    private const string mississippi = "^[0-9]{7,9}$";
    /// <summary>
    /// The | splits this into two whole-string alternatives: one letter followed by 5 to 9 digits,
    /// or exactly 9 digits.
    /// </summary>
    private const string missouri = "^[A-Za-z]{1}[0-9]{5,9}$|^[0-9]{9}$";
    /// <summary>
    /// [R] accepts only an uppercase R, unlike the [A-Za-z] classes, so "A123456R" matches and
    /// "A123456r" does not.
    /// </summary>
    private const string missouri2 = "^[A-Za-z]{1}[0-9]{6}[R]{1}$";
    private const string missouri3 = "^[0-9]{8}[A-Za-z]{2}$";
    private const string missouri4 = "^[0-9]{9}[A-Za-z]{1}$";
    private const string northCarolina = "^[0-9]{1,12}$";
    private const string new_Hampshire = "^[A-Za-z]{3}[0-9]{8}$";
    private const string new_Hampshire2 = "^[0-9]{2}[A-Za-z]{3}[0-9]{5}$";
    private const string newJersey = "^[A-Za-z]{1}[0-9]{14}$";
    private const string newYork = "^[A-Za-z]{1}[0-9]{18}$";
    private const string northDakota = "^[A-Za-z]{3}[0-9]{6}$";
    private const string ohio = "^[A-Za-z]{1}[A-Za-z0-9]{1}[0-9]{3,6}$";
    private const string oklahoma = "^[A-Za-z]{1}[0-9]{9}$";
    private const string oklahoma2 = "^[0-9]{4,9}$";
    private const string oregon = "^[A-Za-z]{1}[0-9]{2,6}$";           
    private const string oregon2 = "^[0-9]{2}[A-Za-z0-9]{2}[0-9]{5}$"; 
    private const string oregon3 = "^[0-9]{1,7}$";                     
    private const string pennsylvania = "^[0-9]{8}$";
    private const string southCarolina = "^[0-9]{5,11}$";
    private const string southDakota = "^[0-9]{4,11}$";
    private const string texas = "^[0-9]{7,8}$";
    private const string rodheIsland = "^[A-Za-z0-9]{1}[0-9]{6}$";
    /// <summary>
    /// [A] accepts only an uppercase A, so "1234567A" matches and "1234567a" does not.
    /// </summary>
    private const string vermont = "^[0-9]{7}[A]{1}$";
    private const string virginIslands = "^[A-Za-z]{1}[0-9]{9,12}$";
    private const string virginIslands2 = "^[0-9]{9,10}$";
    private const string washington = "^[A-Za-z]{3}[A-Za-z0-9]{9}$";
    private const string washington2 = "^[A-Za-z]{1}[A-Za-z*]{6}[0-9]{3}[A-Za-z0-9]{2}$";
    private const string washington3 = "^[A-Za-z]{1}[A-Za-z*]{7}[A-Za-z0-9]{1}[0-9]{1}[A-Za-z*]{1}[A-Za-z0-9]{2}$";
    /// <summary>
    /// In these patterns * may stand in letter positions: washington4 matches "DOE****AB123" as one
    /// letter, six letters or asterisks, then five letters or digits.
    /// </summary>
    private const string washington4 = "^[A-Za-z]{1}[A-Za-z*]{6}[A-Za-z0-9]{5}$";
    private const string washington5 = "^[A-Za-z]{1}[A-Za-z*]{7}[0-9]{2}[A-Za-z0-9]{2}$";
    private const string washington6 = "^[A-Za-z]{1}[A-Za-z*]{8}[0-9]{1}[A-Za-z0-9]{2}$";
    private const string WestVirginia = "^[A-Za-z0-9]{2}[0-9]{5}$";
    private const string manitoba = "^[A-Za-z*]{7}[0-9]{3}[A-Za-z0-9]$";
    private const string ontario = "^[A-Za-z]{1}[0-9]{9,14}$";
    private const string novaScotia = "^[A-Za-z]{4}[0-9]{9}$";
    private const string novaScotia2 = "^[A-Za-z]{3}[0-9]{2,9}$";
    private const string novaScotia3 = "^[A-Za-z]{2}[0-9]{9}$";
    private const string novaScotia4 = "^[A-Za-z*]{5}$|^[A-Za-z*]{5}[0-9]{1,9}$";

    //Helper Methods
    private static bool MatchesAnyPattern(string licenseNumber, string[] patterns)
    {
        foreach (string pattern in patterns)
        {
            if (Regex.IsMatch(licenseNumber, pattern))
            {
                return true;
            }
        }

        return false;
    }

    public override string Key { get => "12F5F0CD-A89C-40BD-88CA-516975FC3B8C"; }

    public override string RuleName { get => "Drivers License Format Rule"; }

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {

        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        // Excluded drivers are skipped here, unlike in the minimum requirements rule, which still
        // checks their names and birth date.
        foreach (Driver driver in subject.Drivers.Where(dr => !dr.IsDeleted && !dr.IsExcluded))
        {
            // A missing number or state is not this rule's concern, so the driver is passed over
            // rather than failed.
            if (string.IsNullOrWhiteSpace(driver.LicenseInfo?.LicenseNumber))
            {
                continue;
            }

            if (string.IsNullOrWhiteSpace(driver.LicenseInfo?.LicenseState))
            {
                continue;
            }

            // LicenseInfo cannot be null here, because both checks above read through it and would
            // have skipped the driver.
            string licenseNumber = driver.LicenseInfo.LicenseNumber;
            string state = driver.LicenseInfo.LicenseState;

            // A state with no entry in the table passes unchecked. The dictionary uses the default
            // case-sensitive comparer, so "ca" finds no entry and also passes. The number is
            // tested as stored, without trimming, so " A1234567" fails the CA pattern.
            if (StateLicensePatterns.TryGetValue(state, out string[]? patterns) && !MatchesAnyPattern(licenseNumber, patterns))
            {
                string message = $"Driver {driver.DriverNumber} has an invalid license number for their state.";
                // The result of Fail is not returned, so the loop goes on and each mismatching
                // driver gets its own driver-scoped failure.
                Fail(message, QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
            }
        }

        // The returned value is read from the base rule's IsValid after any Fail calls above.
        return IsValid;
    }

    /// <summary>
    /// Keys are two-letter uppercase codes, and a number passes if it fits any one pattern in its
    /// array. For HI, "12345" fails nineNumeric and oneAlphaPlusEight but matches
    /// twoToEigthNumeric, so it passes. Because the arrays hold const strings, declaring the table
    /// after the methods does not affect its values.
    /// </summary>
    private static readonly Dictionary<string, string[]> StateLicensePatterns = new()
    {
        ["AL"] = [oneToNineNumeric],
        ["AK"] = [oneToSevenNumeric],
        ["AZ"] = [arizona, arizona1, arizona2, arizona3],
        ["AR"] = [nineNumeric],
        ["CA"] = [oneAlphaPlusSeven],
        ["CO"] = [nineNumeric, colorado],
        ["CT"] = [eigthToNineNumeric],
        ["DE"] = [delaware],
        ["DC"] = [sevenToNineNumeric],
        ["FL"] = [oneAlphaPlustwelve],
        ["GA"] = [sevenToNineNumeric],
        ["HI"] = [nineNumeric, oneAlphaPlusEight, twoToEigthNumeric],
        ["ID"] = [nineNumeric, idaho],
        ["IL"] = [oneAlphaPlustwelve, oneAlphaPlusEleven],
        ["IN"] = [nineToTen, oneAlphaPlusNine],
        ["IA"] = [nineNumeric, iowa],
        ["KS"] = [kansas],
        ["KY"] = [oneAlphaPlusEight],
        ["LA"] = [oneToNineNumeric],
        ["ME"] = [maine, maine2],
        ["MD"] = [oneAlphaPlustwelve],
        ["MA"] = [massachusetts, massachusetts2],
        ["MI"] = [oneAlphaPlustwelve],
        ["MN"] = [oneAlphaPlustwelve],
        ["MS"] = [sevenToNineNumeric],
        ["MO"] = [missouri, missouri2, missouri3, missouri4, nineNumeric],
        ["MT"] = [nineNumeric, thirteenToFourteenNumeric, oneAlphaPlusEigthNumberOrAlpha],
        ["NE"] = [oneAlphaPlusEight],
        ["NV"] = [tenNumeric, twelveNumeric],
        ["NH"] = [new_Hampshire, new_Hampshire2],
        ["NJ"] = [newJersey],
        ["NM"] = [eigthToNineNumeric],
        ["NY"] = [nineNumeric, SixteenNumeric, newYork],
        ["NC"] = [northCarolina],
        ["ND"] = [nineNumeric, northDakota],
        ["OH"] = [nineNumeric, ohio],
        ["OK"] = [oklahoma, oklahoma2],
        ["OR"] = [oregon, oregon2, oregon3],
        ["PA"] = [pennsylvania],
        ["RI"] = [eightNumeric, rodheIsland],
        ["SC"] = [southCarolina],
        ["SD"] = [southDakota],
        ["TN"] = [sevenToNineNumeric],
        ["TX"] = [texas],
        ["UT"] = [fourToTen],
        ["VT"] = [eightNumeric, vermont],
        ["VA"] = [nineNumeric, twelveNumeric, oneAlphaPlusEight],
        ["WA"] = [washington, washington2, washington3, washington4, washington5, washington6],
        ["WV"] = [sevenNumeric, WestVirginia],
        ["WI"] = [oneAlphaPlusThirteen],
        ["WY"] = [nineNumeric],
    };
}

using System.Security.Cryptography;
using System.Text;

namespace CysaRio.AgencyPortal.Logic.Helpers
{
    public static class AddressHasher
    {
        /// <summary>
        /// Builds a SHA256 base64 string identifying the unique combination of address components. This should match the
        /// portal (or at least the intent of the portal). At this time, it uses just 5 values and not the verified address fields
        /// as well, because those seem to be a mess right now.
        /// </summary>
        public static string ComputeAddressHash(
            string line1,
            string line2,
            string city,
            string state,
            string zip
        )
        {
            // normalize
            line1 = (line1 ?? "").Trim().ToUpperInvariant();
            // Every part is trimmed and upper-cased, so " 1 Main St " and "1 MAIN ST" hash alike,
            // and null counts as empty.
            line2 = (line2 ?? "").Trim().ToUpperInvariant();
            city = (city ?? "").Trim().ToUpperInvariant();
            state = (state ?? "").Trim().ToUpperInvariant();
            zip = (zip ?? "").Trim().ToUpperInvariant();

            // The pipe keeps parts apart, so moving text between line1 and line2 changes the hash.
            string raw = $"{line1}|{line2}|{city}|{state}|{zip}";

            using (SHA256 sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                return Convert.ToBase64String(bytes);
            }
        }
    }
}

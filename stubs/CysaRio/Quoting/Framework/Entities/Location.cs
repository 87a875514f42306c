// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
namespace CysaRio.Quoting.Framework.Entities
{
    /// <summary>
    /// A postal address on a quote (garaging or mailing), also used as an agency address.
    /// </summary>
    public class Location
    {
        public string Uuid { get; set; }
        public int LocationNumber { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// Catalog LocationTypeId.
        /// </summary>
        public int LocationType { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string County { get; set; }

        /// <summary>
        /// True when both are the same postal address: Address1, Address2, City, State and
        /// PostalCode match after trimming, ignoring case, with null counting as empty. County,
        /// type and number are not compared. False when other is null.
        /// </summary>
        public bool SameAddress(Location other)
        {
            if (other == null)
            {
                return false;
            }

            return SamePart(Address1, other.Address1)
                && SamePart(Address2, other.Address2)
                && SamePart(City, other.City)
                && SamePart(State, other.State)
                && SamePart(PostalCode, other.PostalCode);
        }

        private static bool SamePart(string left, string right)
        {
            return string.Equals((left ?? string.Empty).Trim(), (right ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}

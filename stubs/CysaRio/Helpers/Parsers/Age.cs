// Stand-in for the maker's CysaRio.Helpers library: completed years between two dates.
namespace CysaRio.Helpers.Parsers
{
    public class Age
    {
        public int Years { get; private set; }

        /// <summary>
        /// The completed years from one date to another; 0 when they are equal.
        /// </summary>
        public static Age GetAge(DateTime from, DateTime asOf)
        {
            int years = asOf.Year - from.Year;
            if (asOf.Date < from.Date.AddYears(years)) years--;
            return new Age { Years = years };
        }
    }
}

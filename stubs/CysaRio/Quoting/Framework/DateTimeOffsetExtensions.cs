// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
using System.Collections.Generic;

namespace CysaRio.Quoting.Framework
{
    public static class DateTimeOffsetExtensions
    {
        /// <summary>
        /// Mountain time, used for program 1 and for any program missing from the map.
        /// </summary>
        private const string DefaultTimeZoneId = "America/Denver";

        /// <summary>
        /// Program id to IANA time zone id. Only program 1 (Mountain time) is known.
        /// </summary>
        private static readonly Dictionary<int, string> ProgramTimeZones = new Dictionary<int, string>
        {
            { 1, "America/Denver" }
        };

        /// <summary>
        /// Returns the same instant in the program's local time zone, so the offset, DateTime and
        /// Date are the program's. Unknown program ids fall back to Mountain time. A value too
        /// close to MinValue or MaxValue to shift is returned with its offset unchanged.
        /// </summary>
        public static DateTimeOffset ToProgramTime(this DateTimeOffset value, int programId)
        {
            TimeZoneInfo zone = GetProgramTimeZone(programId);

            try
            {
                return TimeZoneInfo.ConvertTime(value, zone);
            }
            catch (ArgumentOutOfRangeException)
            {
                return value;
            }
        }

        private static TimeZoneInfo GetProgramTimeZone(int programId)
        {
            if (!ProgramTimeZones.TryGetValue(programId, out string zoneId))
            {
                zoneId = DefaultTimeZoneId;
            }

            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(zoneId);
            }
            catch (TimeZoneNotFoundException)
            {
                // Hosts without IANA data know Mountain time by its Windows id.
                return TimeZoneInfo.FindSystemTimeZoneById("Mountain Standard Time");
            }
        }
    }
}

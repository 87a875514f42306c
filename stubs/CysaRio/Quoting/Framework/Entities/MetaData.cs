// Stands in for the maker's absent CysaRio.Quoting.Framework library: only what src/ uses.
using System.Collections.Generic;
using System.Globalization;

namespace CysaRio.Quoting.Framework.Entities
{
    /// <summary>
    /// Free-form key/value data on a driver or vehicle. Values are kept as invariant-culture
    /// strings, so the bag round-trips through System.Text.Json as a plain object.
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// The stored values by key (keys are case-sensitive).
        /// </summary>
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Adds the value under key, or overwrites the one already there. Non-string values are
        /// stored as their invariant-culture text; null is stored as null.
        /// </summary>
        public void Set(string key, object value)
        {
            ArgumentNullException.ThrowIfNull(key);
            Values ??= new Dictionary<string, string>();
            Values[key] = value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value under key converted to T ("12" as int gives 12, "true" as bool gives
        /// true). Returns default(T) when the key is missing, the value is null or blank for a
        /// non-string T, or the text does not convert.
        /// </summary>
        public T Get<T>(string key)
        {
            if (key == null || Values == null || !Values.TryGetValue(key, out string text) || text == null)
            {
                return default;
            }

            if (typeof(T) == typeof(string) || typeof(T) == typeof(object))
            {
                return (T)(object)text;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            text = text.Trim();
            if (text.Length == 0)
            {
                return default;
            }

            try
            {
                if (target.IsEnum)
                {
                    return (T)Enum.Parse(target, text, true);
                }
                if (target == typeof(bool))
                {
                    // "1" and "0" are accepted as well as "true" and "false".
                    if (text == "1") return (T)(object)true;
                    if (text == "0") return (T)(object)false;
                    return (T)(object)bool.Parse(text);
                }
                if (target == typeof(Guid))
                {
                    return (T)(object)Guid.Parse(text);
                }
                if (target == typeof(DateTimeOffset))
                {
                    return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
                }
                return (T)Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return default;
            }
        }
    }
}

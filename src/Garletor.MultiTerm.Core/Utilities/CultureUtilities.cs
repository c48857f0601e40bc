using System.Globalization;

namespace Garletor.MultiTerm.Core.Utilities
{
    /// <summary>
    /// Culture lookups by ISO locale code.
    /// </summary>
    public static class CultureUtilities
    {
        /// <summary>
        /// The culture of a code such as "en-US" or "de"; null when no culture has that code.
        /// </summary>
        public static CultureInfo GetCultureInfoFromIsoCode(string isoCode)
        {
            try
            {
                return string.IsNullOrEmpty(isoCode) ? null : CultureInfo.GetCultureInfo(isoCode);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// The neutral culture (language without region) of a culture, e.g. "en" for "en-US"; null for
        /// none or the invariant culture.
        /// </summary>
        public static CultureInfo GetNeutralCultureInfoFromCulture(CultureInfo culture)
        {
            while (culture != null && !culture.Equals(CultureInfo.InvariantCulture) && !culture.IsNeutralCulture)
                culture = culture.Parent;
            return culture == null || culture.Equals(CultureInfo.InvariantCulture) ? null : culture;
        }

        /// <summary>
        /// True when the locale's script runs from right to left, as Arabic or Hebrew.
        /// </summary>
        public static bool IsRightToLeft(string isoCode)
        {
            var culture = GetCultureInfoFromIsoCode(isoCode);
            return culture != null && culture.TextInfo.IsRightToLeft;
        }
    }
}

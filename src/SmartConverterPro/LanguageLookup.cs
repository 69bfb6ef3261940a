using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SmartConverterPro
{
    /// <summary>
    /// ISO 639-2 codes and English language names, taken from .NET's neutral cultures.
    /// </summary>
    public class LanguageLookup
    {
        private static List<CultureInfo> cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures)
            .Where(c => !String.IsNullOrEmpty(c.Name)).ToList();

        private CultureInfo cultureForCode(string code)
        {
            return cultures.FirstOrDefault(c => c.ThreeLetterISOLanguageName.Equals(code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null when the code is unknown.
        /// </summary>
        public string FindName(string code)
        {
            if (String.IsNullOrEmpty(code))
                return null;
            CultureInfo culture = cultureForCode(code);
            return culture == null ? null : culture.EnglishName;
        }

        /// <summary>
        /// A new sorted list on each read, so callers may insert into it.
        /// </summary>
        public List<string> AllNames
        {
            get { return cultures.Select(c => c.EnglishName).Distinct().OrderBy(n => n).ToList(); }
        }

        public string FindCode(string name)
        {
            CultureInfo culture = cultures.FirstOrDefault(c => c.EnglishName.Equals(name));
            return culture == null ? null : culture.ThreeLetterISOLanguageName;
        }

        /// <summary>
        /// ISO 639-2 code to its two-letter ISO 639-1 code, the language sent to the catalogues.
        /// </summary>
        public string FindISO6391Code(string code)
        {
            CultureInfo culture = cultureForCode(code);
            return culture == null ? null : culture.TwoLetterISOLanguageName;
        }
    }
}

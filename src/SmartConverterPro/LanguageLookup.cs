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

        /// <summary>
        /// ISO 639-2 bibliographic codes (as in most Matroska files) and their terminology twins, the codes .NET knows.
        /// </summary>
        private static Dictionary<string, string> bibliographicCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "alb", "sqi" }, { "arm", "hye" }, { "baq", "eus" }, { "bur", "mya" }, { "chi", "zho" },
            { "cze", "ces" }, { "dut", "nld" }, { "fre", "fra" }, { "geo", "kat" }, { "ger", "deu" },
            { "gre", "ell" }, { "ice", "isl" }, { "mac", "mkd" }, { "mao", "mri" }, { "may", "msa" },
            { "per", "fas" }, { "rum", "ron" }, { "slo", "slk" }, { "tib", "bod" }, { "wel", "cym" }
        };

        private CultureInfo cultureForCode(string code)
        {
            string terminologyCode;
            if (code != null && bibliographicCodes.TryGetValue(code, out terminologyCode))
                code = terminologyCode;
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

/*
 * Makes text full-width: printable ASCII (not the space, which stays a field separator) becomes
 * its full-width form ("A1!" -> "Ａ１！"), and half-width katakana becomes full-width katakana
 * ("ｶﾞ" -> "ガ").
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer
{
    public static class FullwidthExtensions
    {
        private static readonly Regex HalfwidthKana = new Regex("[\uFF61-\uFF9F]+", RegexOptions.Compiled);

        public static IEnumerable<string> ConvertToFullwidth(this IEnumerable<string> lines)
        {
            return lines.Select(ToFullwidth);
        }

        private static string ToFullwidth(string line)
        {
            var widened = new string(line.Select(c => '!' <= c && c <= '~' ? (char)(c + 0xFEE0) : c).ToArray());
            return HalfwidthKana.Replace(widened, m => m.Value.Normalize(NormalizationForm.FormKC));
        }
    }
}

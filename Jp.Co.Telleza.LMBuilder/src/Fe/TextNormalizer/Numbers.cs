/*
 * Spells a digit string as a Japanese numeral with place values ("2024" -> "二千二十四"), in groups
 * of four digits (万, 億, 兆, ...). Leading zeros are ignored, and zero alone is "零". A string too
 * long for the named units is read digit by digit.
 */
using System.Linq;
using System.Text;

namespace Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer
{
    public static class Numbers
    {
        private const string Digits = "〇一二三四五六七八九";
        private static readonly string[] SmallUnits = { "", "十", "百", "千" };
        private static readonly string[] LargeUnits =
        {
            "", "万", "億", "兆", "京", "垓", "秭", "穣", "溝", "澗", "正", "載", "極",
            "恒河沙", "阿僧祇", "那由他", "不可思議", "無量大数"
        };

        public static string Num2Ja(string digits)
        {
            var num = digits.TrimStart('0');
            if (num.Length == 0)
            {
                return "零";
            }

            if (num.Length > LargeUnits.Length * 4)
            {
                return string.Concat(num.Select(c => Digits[c - '0']));
            }

            var groupCount = (num.Length + 3) / 4;
            num = num.PadLeft(groupCount * 4, '0');
            var result = new StringBuilder();
            for (var g = 0; g < groupCount; g++)
            {
                var group = num.Substring(g * 4, 4);
                // A group of four zeros gets no unit: "100000000" is "一億", not "一億万".
                if (group == "0000")
                {
                    continue;
                }

                for (var k = 0; k < 4; k++)
                {
                    var d = group[k] - '0';
                    if (d == 0)
                    {
                        continue;
                    }

                    // 1 is not spoken before 十, 百 and 千: "十一", "百", "千万".
                    if (d != 1 || k == 3)
                    {
                        result.Append(Digits[d]);
                    }
                    result.Append(SmallUnits[3 - k]);
                }
                result.Append(LargeUnits[groupCount - 1 - g]);
            }

            return result.ToString();
        }
    }
}

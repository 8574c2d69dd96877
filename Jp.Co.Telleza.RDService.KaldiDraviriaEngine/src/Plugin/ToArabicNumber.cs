/*
 * Rewrites number words in recognizer results as Arabic digits and keeps a transcript for each
 * channel. The public Apply parses each JSON response. On a "final" one, the private Apply scans
 * every N-best list for runs of words whose part-of-speech tag marks a kanji numeral.
 * GetArabicNumber collapses each run into one word, and the top context's text is stored for that
 * channel. On "complete", the stored sentences are joined by spaces and that channel's list is
 * emptied. GetArabicNumber rebuilds the kanji string from the tags, and ConvertToArabicNumber
 * repeatedly calls GetNumberPart to peel off groups below ten thousand and scale them by the
 * 万-style units in JapaneseNumberUnit.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Jp.Co.Telleza.RDService.RDCommon;
using KaldiResponse = Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response.KaldiDraviriaResponse;
using KaldiWord = Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response.AsrNBestWord;
using KaldiContext = Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response.AsrResponseContext;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    /// <summary>
    /// Lookup table of kanji numerals. Value is the unit's worth and Digit is the count of decimal
    /// places it spans (1 for 0–9, 2 for 十, 5 for 万). IsNumber is true up to 千 and false for 万 and
    /// above, which ConvertToArabicNumber treats as multipliers of a preceding group.
    /// </summary>
    internal class JapaneseNumberUnit
    {
        public string Word { get; } = string.Empty;

        public double Value { get; }

        public int Digit { get; } = -1;

        public bool IsNumber { get; }

        public JapaneseNumberUnit(string word, double value, int digit, bool isNumber)
        {
            Word = word;
            Value = value;
            Digit = digit;
            IsNumber = isNumber;
        }

        /// <summary>
        /// Returns the shared table instance for a known single character, or null for any other
        /// string.
        /// </summary>
        public static JapaneseNumberUnit? GetNumberUnit(string word)
        {
            if (UnitInfo.ContainsKey(word))
                return UnitInfo[word];
            return null;
        }

        private static Dictionary<string, JapaneseNumberUnit> UnitInfo { get; } = new Dictionary<string, JapaneseNumberUnit>()
        {
            {"０", new JapaneseNumberUnit("０", 0, 1, true) },
            {"零", new JapaneseNumberUnit("零", 0, 1, true) },
            {"一", new JapaneseNumberUnit("一", 1, 1, true) },
            {"二", new JapaneseNumberUnit("二", 2, 1, true) },
            {"三", new JapaneseNumberUnit("三", 3, 1, true) },
            {"四", new JapaneseNumberUnit("四", 4, 1, true) },
            {"五", new JapaneseNumberUnit("五", 5, 1, true) },
            {"六", new JapaneseNumberUnit("六", 6, 1, true) },
            {"七", new JapaneseNumberUnit("七", 7, 1, true) },
            {"八", new JapaneseNumberUnit("八", 8, 1, true) },
            {"九", new JapaneseNumberUnit("九", 9, 1, true) },
            {"十", new JapaneseNumberUnit("十", 10, 2, true) },
            {"百", new JapaneseNumberUnit("百", 100, 3, true) },
            {"千", new JapaneseNumberUnit("千", 1000, 4, true) },
            {"万", new JapaneseNumberUnit("万", 1E+04, 5, false) },
            {"億", new JapaneseNumberUnit("億", 1E+08, 9, false) },
            {"兆", new JapaneseNumberUnit("兆", 1E+12, 13, false) },
            {"京", new JapaneseNumberUnit("京", 1E+16, 17, false) },
            {"垓", new JapaneseNumberUnit("垓", 1E+20, 21, false) },
        };
    }

    public class ToArabicNumber : IResultPlugin
    {
        /// <summary>
        /// Finished sentences keyed by channel. Only channels 0 and 1 exist, so any other channel
        /// throws inside Apply and the caller gets the input JSON back.
        /// </summary>
        private Dictionary<int, List<string>> Text { get; set; } = new Dictionary<int, List<string>>();

        /// <summary>
        /// Part-of-speech prefix marking a numeral; the character right after it is taken as the
        /// kanji the word stands for.
        /// </summary>
        private static string NumberPos { get; } = "名詞-数詞_";

        private static string Number = "[一二三四五六七八九零０]";

        /// <summary>
        /// Matches one group below ten thousand at the start only, in 千, 百, 十, ones order, each
        /// place optionally led by a digit. Every part is optional, so it can match nothing.
        /// </summary>
        private static string Pattern = $"^({Number}?千)?({Number}?百)?({Number}?十)?({Number})?";

        public ToArabicNumber()
        {
            Text[0] = new List<string>();
            Text[1] = new List<string>();
        }

        /// <summary>
        /// Ignores the command and always returns false.
        /// </summary>
        public bool SetParam(string command)
        {
            return false;
        }

        public string Apply(string json)
        {
            try
            {
                var response = JsonIO.JsonToObject<KaldiResponse>(json);
                // A final result is converted and its first context's text is queued for the
                // channel. A complete result replaces the first context's text with the queue and
                // resets it, so finals must arrive before their complete.
                if (response.Status == "final")
                {
                    response = Apply(response);
                    Text[response.Ch!.Value].Add(response.Contexts[0].Text);
                }
                else if (response.Status == "complete")
                {
                    response.Contexts[0].Text = string.Join(" ", Text[response.Ch!.Value]);
                    Text[response.Ch!.Value].Clear();
                }
                return JsonIO.ObjectToJson(response);
            }
            catch
            {
                // Any failure, such as malformed JSON, a missing channel or a tag ending right
                // after the numeral prefix, returns the input exactly as received.
                return json;
            }
        }

        /// <summary>
        /// 入力のAsrResponseをもとに、数字が日本語表記のところをアラビア数字に置き換える
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private static KaldiResponse Apply(KaldiResponse response)
        {
            var new_words = new List<KaldiWord>();
            var number_words = new List<KaldiWord>();
            // Both lists are shared across every N-best list. This local function flushes a
            // pending run of numerals as one merged word.
            void ConvNumberWords() { if (0 < number_words.Count) { new_words.Add(GetArabicNumber(number_words)); number_words.Clear(); } }
            foreach (var ctx in response.Contexts)
            {
                foreach (var nbest in ctx.NBest)
                {
                    foreach (var word in nbest.Words)
                    {
                        if (IsConvertable(word))
                        {
                            number_words.Add(word);
                        }
                        else
                        {
                            ConvNumberWords();
                            new_words.Add(word);
                        }
                    }
                    ConvNumberWords();

                    // Copied because new_words is cleared and reused for the next N-best list.
                    nbest.Words = new List<KaldiWord>(new_words);
                    new_words.Clear();
                    number_words.Clear();

                    // Rebuilt by concatenating the word texts with no separator.
                    nbest.Text = string.Empty;
                    foreach (var word in nbest.Words)
                        nbest.Text += word.Text;
                }
                // The context text follows the first N-best entry; when there is none, the old
                // text stays and a warning is logged.
                if (0 < ctx.NBest.Count)
                    ctx.Text = ctx.NBest[0].Text;
                else
                    RDLogger.Warn("{0}: The number of NBest is 0.", RDLogger.CallerInfo());
            }
            return response;
        }

        /// <summary>
        /// 入力された単語が数字の場合、Trueを返す
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        private static bool IsConvertable(KaldiWord word)
        {
            // Substring assumes the prefix begins the tag. A merged word's tag ends in *, which is
            // not a unit, so it is never merged again.
            if (word.Pos.Contains(NumberPos))
            {
                var num_unit_str = word.Pos.Substring(NumberPos.Length)[0].ToString();
                if (JapaneseNumberUnit.GetNumberUnit(num_unit_str) != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 入力されたKaldiWordのリストからアラビア数字に変換した数値を含むKaldiWordを返す
        /// <para>変換した数値を含むKaldiWordは、入力リストの先頭要素を書き換えて返す</para>
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
        private static KaldiWord GetArabicNumber(List<KaldiWord> words)
        {
            // Example: tags ending in 三, 百, 万 give org 三百万, which ConvertToArabicNumber turns into
            // 3000000.
            var org = string.Empty;
            var prons = new List<string>();
            foreach (var word in words)
            {
                org += word.Pos.Substring(NumberPos.Length);
                prons.Add(word.Pron);
            }
            // The first word is changed in place and returned. Its text joins the converted
            // strings with nothing between, its pronunciations are concatenated, its confidence is
            // averaged over the run, and its end time is taken from the last word.
            words[0].Text = string.Join("", ConvertToArabicNumber(org));
            words[0].Pron = string.Join("", prons);
            words[0].Confidence = words.Average(e => e.Confidence);
            // The IndexOf test skips the first word so that its own phones are not appended to
            // itself.
            words.ForEach(e => { if (0 < words.IndexOf(e)) words[0].Phons.AddRange(e.Phons); });
            words[0].Pos = NumberPos + "*";
            words[0].EndSec = words[^1].EndSec;

            return words[0];
        }


        /// <summary>
        /// 入力された文字列から日本語表記の数字を分割する
        /// </summary>
        /// <param name="text">日本語表記の数字を含む文字列</param>
        /// <returns>日本語表記の数字, 残りの文字列</returns>
        public static (string?, string) GetNumberPart(string text)
        {
            var regex = new Regex(Pattern);
            var match = regex.Match(text);
            // An empty match is reported as null, with the text returned untouched.
            if (string.IsNullOrEmpty(match.Value))
                return (null, text);
            var num_part = text.Substring(match.Index, match.Length);

            // A digit waits in factor until a place unit multiplies it, with 1 used when no digit
            // came first, and a trailing digit is added as ones. Example: 三百五 gives 300 + 5 = 305,
            // and 千二十 gives 1000 + 20 = 1020.
            var result = 0.0;
            int? factor = null;
            foreach (var numeral in num_part)
            {
                var unit = JapaneseNumberUnit.GetNumberUnit(numeral.ToString())!;
                if (unit.Digit == 1)
                    factor = (int)unit.Value;
                else
                {
                    if (factor == null)
                        factor = 1;
                    result += unit.Value * factor!.Value;
                    factor = null;
                }
            }
            if (factor != null)
                result += factor!.Value;

            // The anchor makes the match start at index 0, so the remainder begins right after its
            // length.
            return (result.ToString(), text.Substring(match.Length));
        }

        /// <summary>
        /// 入力された文字列内の日本語表記の数字をアラビア数字に変換する
        /// </summary>
        /// <param name="text">日本語表記の数字を含む文字列</param>
        /// <returns></returns>
        public static List<string> ConvertToArabicNumber(string text)
        {
            // subtotal gathers groups scaled by myriad units, and lastUnit remembers the last unit.
            // An equal or larger unit, as in 二万三万, closes the current value (20000) and starts a
            // new one (30000).
            var subtotal = 0.0;
            JapaneseNumberUnit? lastUnit = null;
            var result = new List<string>();

            string? last_part = text;
            while (!string.IsNullOrEmpty(last_part))
            {
                (var num_part, last_part) = GetNumberPart(last_part);
                if (string.IsNullOrEmpty(num_part))
                {
                    // No numeral at the front, such as a lone 万, so that character is copied
                    // through literally.
                    result.Add(last_part[0].ToString());
                    last_part = last_part.Substring(1);
                }
                else if (!string.IsNullOrEmpty(last_part))
                {
                    var next = JapaneseNumberUnit.GetNumberUnit(last_part[0].ToString());
                    // A following digit or place unit means this number has ended. For example, 一二
                    // yields 1 and then 2, which the caller joins into 12.
                    if (next == null || next.IsNumber)
                    {
                        subtotal += double.Parse(num_part);
                        result.Add(subtotal.ToString());
                        subtotal = 0;
                        lastUnit = null;
                    }
                    else
                    {
                        last_part = last_part.Substring(1);
                        if (lastUnit != null && lastUnit.Digit <= next.Digit)
                        {
                            result.Add(subtotal.ToString());
                            subtotal = next.Value * double.Parse(num_part);
                        }
                        else
                        {
                            subtotal += next.Value * double.Parse(num_part);
                        }
                        lastUnit = next;
                    }
                }
                else
                {
                    // The text ended on a group, so it is added to the pending value; 三百二十万五千
                    // gives 3200000 + 5000 = 3205000.
                    subtotal += double.Parse(num_part);
                }
            }
            // subtotal is never negative, so the pending value is always appended, even when it is
            // 0.
            if (0 <= subtotal)
                result.Add(subtotal.ToString());
            return result;
        }
    }
}

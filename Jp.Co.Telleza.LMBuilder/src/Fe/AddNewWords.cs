/*
 * Reads a domain word file whose lines carry a target key, a positive weight, a surface form and a
 * reading. For each one it rewrites every ARPA n-gram entry containing a target key into one new
 * entry per domain word, shifting the log10 probability by the weight's log10 for unigrams and for
 * entries ending in the key. Original entries keep their places, with their generated variants
 * placed right after them, and the header counts are recomputed before the model is written. Each
 * domain word's readings are then turned into space-separated phonemes by an ordered list of regex
 * rewrites and appended to a copy of the base lexicon. All state lives in instance fields filled
 * by the parsing step, so the steps must run in the order Execute calls them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Fe;

/// <summary>
/// The instance fields are filled by ParseUserWord and MergeNgram and never cleared, so each later
/// step reads what the earlier ones left behind.
/// </summary>
public class AddNewWords
{
    // カタカナ表記からIPA音素列への変換ルール
    private static readonly List<KeyValuePair<string, string>> KanaToIpaRules = new()
    {
        // ===== Admin Add START =====
        new("(・)"," "),
        new("ンー", " N N"),
        new("—", ":"),
        new("a", " e i"),
        new("b", " b i:"),
        new("c", " sh i:"),
        new("d", " d i:"),
        new("e", " i:"),
        new("f", " e h u"),
        new("g", " g i:"),
        new("h", " e q ch i"),
        new("i", " a i"),
        new("j", " j e:"),
        new("k", " k e:"),
        new("l", " e r u"),
        new("m", " e m u"),
        new("n", " e n u"),
        new("o", " o:"),
        new("p", " p i:"),
        new("q", " ky u:"),
        new("r", " a: r u"),
        new("s", " e s u"),
        new("t", " t i:"),
        new("u", " y u:"),
        new("v", " b u i"),
        new("w", " d a b u ry u"),
        new("x", " e q k u s u"),
        new("y", " w a i"),
        new("z", " z e q t o"),
        new("A", " e i"),
        new("B", " b i:"),
        new("C", " sh i:"),
        new("D", " d i:"),
        new("E", " i:"),
        new("F", " e h u"),
        new("G", " g i:"),
        new("H", " e q ch i"),
        new("I", " a i"),
        new("J", " j e:"),
        new("K", " k e:"),
        new("L", " e r u"),
        new("M", " e m u"),
        new("N", " e n u"),
        new("O", " o:"),
        new("P", " p i:"),
        new("Q", " ky u:"),
        new("R", " a: r u"),
        new("S", " e s u"),
        new("T", " t i:"),
        new("U", " y u:"),
        new("V", " b u i"),
        new("W", " d a b u ry u"),
        new("X", " e q k u s u"),
        new("Y", " w a i"),
        new("Z", " z e q t o"),

        new("、", ""),
        new("^ー", ""),
        // ===== Admin Add END =====
        new("つぁ", " ts u a"),
        new("くぁ", " k u a"),
        new("でぃ", " d i"),
        new("てぃ", " t i"),
        new("すぃ", " s i"),
        new("ずぃ", " z i"),
        new("きゃ", " ky a"),
        new("きゅ", " ky u"),
        new("きょ", " ky o"),
        new("しゃ", " sh a"),
        new("しゅ", " sh u"),
        new("しぇ", " sh e"),
        new("しょ", " sh o"),
        new("ちゃ", " ch a"),
        new("ちゅ", " ch u"),
        new("ちぇ", " ch e"),
        new("ちょ", " ch o"),
        new("にゃ", " ny a"),
        new("にゅ", " ny u"),
        new("にょ", " ny o"),
        new("ひゃ", " hy a"),
        new("ひゅ", " hy u"),
        new("ひょ", " hy o"),
        new("みゃ", " my a"),
        new("みゅ", " my u"),
        new("みょ", " my o"),
        new("りゃ", " ry a"),
        new("りゅ", " ry u"),
        new("りょ", " ry o"),
        new("ぎゃ", " gy a"),
        new("ぎゅ", " gy u"),
        new("ぎょ", " gy o"),
        new("じゃ", " j a"),
        new("ぢゃ", " j a"),
        new("じゅ", " j u"),
        new("じぇ", " j e"),
        new("じょ", " j o"),
        new("びゃ", " by a"),
        new("びゅ", " by u"),
        new("びょ", " by o"),
        new("ぴゃ", " py a"),
        new("ぴゅ", " py u"),
        new("ぴょ", " py o"),
        new("うぃ", " w i"),
        new("うぇ", " w e"),
        new("うぉ", " w o"),
        new("ふぁ", " f a"),
        new("ふぃ", " f i"),
        new("ふぇ", " f e"),
        new("ふぉ", " f o"),
        new("う゛ぁ", " b u a"),
        new("う゛ぃ", " b u i"),
        new("う゛ぅ", " b u:"),
        new("う゛ぇ", " b u e"),
        new("う゛ぉ", " b u o"),
        new("あ", " a"),
        new("い", " i"),
        new("う", " u"),
        new("え", " e"),
        new("お", " o"),
        new("か", " k a"),
        new("き", " k i"),
        new("く", " k u"),
        new("け", " k e"),
        new("こ", " k o"),
        new("さ", " s a"),
        new("し", " sh i"),
        new("す", " s u"),
        new("せ", " s e"),
        new("そ", " s o"),
        new("た", " t a"),
        new("ち", " ch i"),
        new("つ", " ts u"),
        new("て", " t e"),
        new("と", " t o"),
        new("な", " n a"),
        new("に", " n i"),
        new("ぬ", " n u"),
        new("ね", " n e"),
        new("の", " n o"),
        new("は", " h a"),
        new("ひ", " h i"),
        new("ふ", " f u"),
        new("へ", " h e"),
        new("ほ", " h o"),
        new("ま", " m a"),
        new("み", " m i"),
        new("む", " m u"),
        new("め", " m e"),
        new("も", " m o"),
        new("ら", " r a"),
        new("り", " r i"),
        new("る", " r u"),
        new("れ", " r e"),
        new("ろ", " r o"),
        new("が", " g a"),
        new("ぎ", " g i"),
        new("ぐ", " g u"),
        new("げ", " g e"),
        new("ご", " g o"),
        new("ざ", " z a"),
        new("じ", " j i"),
        new("ず", " z u"),
        new("ぜ", " z e"),
        new("ぞ", " z o"),
        new("だ", " d a"),
        new("ぢ", " j i"),
        new("づ", " z u"),
        new("で", " d e"),
        new("ど", " d o"),
        new("ば", " b a"),
        new("び", " b i"),
        new("ぶ", " b u"),
        new("べ", " b e"),
        new("ぼ", " b o"),
        new("ぱ", " p a"),
        new("ぴ", " p i"),
        new("ぷ", " p u"),
        new("ぺ", " p e"),
        new("ぽ", " p o"),
        new("や", " y a"),
        new("ゆ", " y u"),
        new("よ", " y o"),
        new("わ", " w a"),
        new("ん", " N"),
        new("っ", " q"),
        new("ー", ":"),
        new("ゐ", " i"),
        new("を", " o"),
        new("ツァ", " ts u a"),
        new("ディ", " d i"),
        new("ティ", " t i"),
        new("スィ", " s i"),
        new("ズィ", " z i"),
        new("キャ", " ky a"),
        new("キュ", " ky u"),
        new("キョ", " ky o"),
        new("シャ", " sh a"),
        new("シュ", " sh u"),
        new("シェ", " sh e"),
        new("ショ", " sh o"),
        new("チャ", " ch a"),
        new("チュ", " ch u"),
        new("チェ", " ch e"),
        new("チョ", " ch o"),
        new("ニャ", " ny a"),
        new("ニュ", " ny u"),
        new("ニョ", " ny o"),
        new("ヒャ", " hy a"),
        new("ヒュ", " hy u"),
        new("ヒョ", " hy o"),
        new("ミャ", " my a"),
        new("ミュ", " my u"),
        new("ミョ", " my o"),
        new("リャ", " ry a"),
        new("リュ", " ry u"),
        new("リョ", " ry o"),
        new("ギャ", " gy a"),
        new("ギュ", " gy u"),
        new("ギョ", " gy o"),
        new("ジャ", " j a"),
        new("ヂャ", " j a"),
        new("ジュ", " j u"),
        new("ジェ", " j e"),
        new("ジョ", " j o"),
        new("ビャ", " by a"),
        new("ビュ", " by u"),
        new("ビョ", " by o"),
        new("ピャ", " py a"),
        new("ピュ", " py u"),
        new("ピョ", " py o"),
        new("ウィ", " w i"),
        new("ウェ", " w e"),
        new("ウォ", " w o"),
        new("ファ", " f a"),
        new("フィ", " f i"),
        new("フェ", " f e"),
        new("フォ", " f o"),
        new("デュ", " d u"),
        new("ヴィ", " b i"),
        new("ツァ", " ts a"),
        new("ドゥ", " d u"),
        new("トゥ", " t u"),
        new("ツィ", " t i"),
        new("テュ", " ch u"),
        new("ツェ", " ch e"),
        new("ツィ", " ch i"),
        new("フュ", " f u"),
        new("イェ", " i e"),
        new("ウォ", " u o"),
        new("ウヮ", " u w a"),
        new("ア", " a"),
        new("イ", " i"),
        new("ウ", " u"),
        new("エ", " e"),
        new("オ", " o"),
        new("カ", " k a"),
        new("キ", " k i"),
        new("ク", " k u"),
        new("ケ", " k e"),
        new("コ", " k o"),
        new("サ", " s a"),
        new("シ", " sh i"),
        new("ス", " s u"),
        new("セ", " s e"),
        new("ソ", " s o"),
        new("タ", " t a"),
        new("チ", " ch i"),
        new("ツ", " ts u"),
        new("テ", " t e"),
        new("ト", " t o"),
        new("ナ", " n a"),
        new("ニ", " n i"),
        new("ヌ", " n u"),
        new("ネ", " n e"),
        new("ノ", " n o"),
        new("ハ", " h a"),
        new("ヒ", " h i"),
        new("フ", " f u"),
        new("ヘ", " h e"),
        new("ホ", " h o"),
        new("マ", " m a"),
        new("ミ", " m i"),
        new("ム", " m u"),
        new("メ", " m e"),
        new("モ", " m o"),
        new("ラ", " r a"),
        new("リ", " r i"),
        new("ル", " r u"),
        new("レ", " r e"),
        new("ロ", " r o"),
        new("ガ", " g a"),
        new("ギ", " g i"),
        new("グ", " g u"),
        new("ゲ", " g e"),
        new("ゴ", " g o"),
        new("ザ", " z a"),
        new("ジ", " j i"),
        new("ズ", " z u"),
        new("ゼ", " z e"),
        new("ゾ", " z o"),
        new("ダ", " d a"),
        new("ヂ", " j i"),
        new("ヅ", " z u"),
        new("デ", " d e"),
        new("ド", " d o"),
        new("バ", " b a"),
        new("ビ", " b i"),
        new("ブ", " b u"),
        new("ベ", " b e"),
        new("ボ", " b o"),
        new("パ", " p a"),
        new("ピ", " p i"),
        new("プ", " p u"),
        new("ペ", " p e"),
        new("ポ", " p o"),
        new("ヤ", " y a"),
        new("ユ", " y u"),
        new("ヨ", " y o"),
        new("ワ", " w a"),
        new("ン", " N"),
        new("ッ", " q"),
        new("ー", ":"),
        new("ゑ", " e"),
        new("ゝ", ""),
        new("ゞ", ""),
        new("ヰ", " i"),
        new("ゎ", ""),
        new("ヽ", ""),
        new("ヾ", ""),
        new("「", ""),
        new("」", ""),
        new("ヶ", ""),
        new("ヲ", " o"),
        new("ヴ", " b u"),
        new("ァ", " a"),
        new("ィ", " i"),
        new("ゥ", " u"),
        new("ェ", " e"),
        new("ォ", " o"),
        new("ヮ", " w a"),
        new("ぁ", " a"),
        new("ぃ", " i"),
        new("ぅ", " u"),
        new("ぇ", " e"),
        new("ぉ", " o"),
        new("ゃ", " y a"),
        new("ゅ", " y u"),
        new("ょ", " y o"),
        new("ャ", " y a"),
        new("ュ", " y u"),
        new("ョ", " y o"),
        new("Ａ", " e i"),
        new("Ｂ", " b i:"),
        new("Ｃ", " sh i:"),
        new("Ｄ", " d i:"),
        new("Ｅ", " i:"),
        new("Ｆ", " e h u"),
        new("Ｇ", " g i:"),
        new("Ｈ", " e q ch i"),
        new("Ｉ", " a i"),
        new("Ｊ", " j e:"),
        new("Ｋ", " k e:"),
        new("Ｌ", " e r u"),
        new("Ｍ", " e m u"),
        new("Ｎ", " e n u"),
        new("Ｏ", " o:"),
        new("Ｐ", " p i:"),
        new("Ｑ", " ky u:"),
        new("Ｒ", " a: r u"),
        new("Ｓ", " e s u"),
        new("Ｔ", " t i:"),
        new("Ｕ", " y u:"),
        new("Ｖ", " b u i"),
        new("Ｗ", " d a b u ry u"),
        new("Ｘ", " e q k u s u"),
        new("Ｙ", " w a i"),
        new("Ｚ", " z e q t o"),
        new("ａ", " e i"),
        new("ｂ", " b i:"),
        new("ｃ", " sh i:"),
        new("ｄ", " d i:"),
        new("ｅ", " i:"),
        new("ｆ", " e h u"),
        new("ｇ", " g i:"),
        new("ｈ", " e q ch i"),
        new("ｉ", " a i"),
        new("ｊ", " j e:"),
        new("ｋ", " k e:"),
        new("ｌ", " e r u"),
        new("ｍ", " e m u"),
        new("ｎ", " e n u"),
        new("ｏ", " o:"),
        new("ｐ", " p i:"),
        new("ｑ", " ky u:"),
        new("ｒ", " a: r u"),
        new("ｓ", " e s u"),
        new("ｔ", " t i:"),
        new("ｕ", " y u:"),
        new("ｖ", " b u i"),
        new("ｗ", " d a b u ry u"),
        new("ｘ", " e q k u s u"),
        new("ｙ", " w a i"),
        new("ｚ", " z e q t o"),

        new("ヱ",""),
        new(":+", ":"),
        new("・",""),
        new("．", ""),
        new(",", ""),
        new("，", ""),
        new("、", ""),
        new("N:",""),
        new(",",""),
        new(@"\.",""),
        new(" q:", ":"),
    };

    /// <summary>
    /// Distinct target keys from the domain word file in ascending sort order; ReplaceNgramEntry
    /// tries keys in this order and MergeLexicon writes lexicon lines in it.
    /// </summary>
    private readonly List<string> targetList = [];
    /// <summary>
    /// Weights per target key in input order; index i pairs with index i of the same key's list in
    /// newWordList.
    /// </summary>
    private readonly Dictionary<string, List<double>> probList = [];
    /// <summary>
    /// Rewritten word strings per target key, each of the form "surface+reading+tag", where the tag
    /// is derived from the key in ParseUserWord.
    /// </summary>
    private readonly Dictionary<string, List<string>> newWordList = [];
    /// <summary>
    /// Every kept line of the output ARPA body: section headers, original entries each followed by
    /// their generated variants, and blank separators after the first section.
    /// </summary>
    private readonly List<string> mergedNgram = [];
    /// <summary>
    /// Maps each n-gram order to its number of entry lines, original plus generated, for the \data\
    /// header.
    /// </summary>
    private readonly Dictionary<int, int> mergedNgramCounts = [];

    /// <summary>
    /// Execute
    /// </summary>
    /// <param name="baseArpaPath"></param>
    /// <param name="baseLexiconPath"></param>
    /// <param name="domainWordPath"></param>
    /// <param name="outArpaPath"></param>
    /// <param name="outLexiconPath"></param>
    public void Execute(string baseArpaPath, string baseLexiconPath, string domainWordPath, string outArpaPath, string outLexiconPath)
    {
        // Must run first: it fills targetList, probList and newWordList, which both merge steps
        // read, and it throws if no valid entry was found.
        ParseUserWord(domainWordPath);
        Progress.Toward(10);
        // mergeNgram
        MergeNgram(baseArpaPath);

        // Writes the model from the in-memory results of MergeNgram, so it must follow it; the
        // whole model body is held in memory until this point.
        ExportNgram(outArpaPath);

        // mergeLexicon
        MergeLexicon(baseLexiconPath, outLexiconPath);
        Progress.Toward(20);
    }



    /// <summary>
    /// Parse User Pronounce
    /// </summary>
    /// <param name="domainWordPath"></param>
    private void ParseUserWord(string domainWordPath)
    {
        using TextReader reader = new StreamReader(
                new FileStream(domainWordPath, FileMode.Open, FileAccess.Read));
        //domain word
        var line = string.Empty;
        // Tracks which keys already have dictionary lists, since Dictionary.Add throws on a
        // repeated key; later lines with the same key only append to the existing lists.
        HashSet<string> targetKeys = new();
        while ((line = reader.ReadLine()) != null)
        {
            // Fields are split on any run of whitespace, so tabs and multiple spaces both separate
            // them, but leading or trailing whitespace yields an empty token and the line then
            // fails the count check.
            var token = Regex.Split(line, @"\s+");
            // A valid line has exactly four fields: target key, weight, surface form and reading;
            // anything else is logged and skipped.
            if (token.Length != 4)
            {
                BuildLMLogger.Warn($"Invalid user word {line}, ignored.");
                continue;
            }

            // The key is itself '+'-separated, and its third non-empty part is carried into the
            // new word; a key with fewer than three parts throws IndexOutOfRangeException here.
            var tokenRead = token[0].Split('+', StringSplitOptions.RemoveEmptyEntries);
            var newWords = $"{token[2]}+{token[3]}+{tokenRead[2]}";
            // Example: key "a+b+c_d" with surface "S" and reading "R" gives "S+R+c_d", then the
            // final "_" suffix is swapped for the surface, giving "S+R+c_S"; a third part without
            // an underscore is left unchanged.
            newWords = Regex.Replace(newWords, "_[^_]+$", $"_{token[2]}");
            // Parsed with the invariant culture and not range-checked here; a non-numeric weight
            // throws FormatException and ends the run, while non-positive weights are rejected
            // only when ReplaceNgramEntry uses them.
            var p = double.Parse(token[1], CultureInfo.InvariantCulture);
            if (!targetKeys.Contains(token[0]))
            {
                // Both lists are created together so that their indexes stay aligned for the key.
                probList.Add(token[0], []);
                newWordList.Add(token[0], []);
            }

            targetKeys.Add(token[0]);
            probList[token[0]].Add(p);
            newWordList[token[0]].Add(newWords);
        }

        targetList.AddRange(targetKeys.ToList());
        // List.Sort uses the default culture-aware string comparer, and this order decides which
        // key ReplaceNgramEntry tries first.
        targetList.Sort();    //assending
        if (targetList.Count == 0)
        {
            // Raised only after the whole file is read, so a file whose lines were all skipped as
            // invalid also ends here.
            throw new InvalidDataException("Empty word file entries.");
        }
    }

    /// <summary>
    /// Merge N-Gram with user word
    ///
    /// </summary>
    /// <param name="srcArpaPath"></param>
    private void MergeNgram(string srcArpaPath)
    {
        using TextReader reader = new StreamReader(
                new FileStream(srcArpaPath, FileMode.Open, FileAccess.Read));
        // Order of the section being read; each entry takes the order of the most recent
        // "\N-grams:" header.
        var nGram = 0;
        var line = string.Empty;
        while ((line = reader.ReadLine()) != null)
        {
            // The \data\ block and the \end\ marker are dropped because ExportNgram writes them
            // afresh with the new counts.
            if (line.StartsWith(@"\data\") || line.StartsWith(@"\end\") || Regex.IsMatch(line, @"^ngram\s+\d+=\d+"))
            {
                continue;
            }

            // Blank lines before the first section header are dropped, which removes the gap after
            // the \data\ block; later blank lines are kept as separators but are not counted.
            if (mergedNgramCounts.Count == 0 && string.IsNullOrEmpty(line))
            {
                continue;
            }

            // The original line always goes first, so each generated variant follows the entry it
            // came from.
            List<string> lineResult = new() { line };
            var m = Regex.Match(line, @"^\\(\d+)-grams:");
            if (m.Success)
            {
                // Registering the order here gives a section with no entries a count of 0 in the
                // header.
                nGram = int.Parse(m.Groups[1].Value);
                if (!mergedNgramCounts.ContainsKey(nGram))
                {
                    mergedNgramCounts[nGram] = 0;
                }
            }
            else if (!string.IsNullOrEmpty(line))
            {
                // ===== Admin Update START =====
                var newEntry = ReplaceNgramEntry(line, nGram);
                lineResult.AddRange(newEntry);
                // lineResult holds the original entry plus its variants, so one entry with two
                // variants adds 3 to the section's count.
                mergedNgramCounts[nGram] += lineResult.Count;
                // ===== Admin Update END =====
            }

            // ===== Admin Fix START =====
            mergedNgram.AddRange(lineResult);
            // ===== Admin Fix END =====
        }
    }

    /// <summary>
    /// Export to arpa file
    /// </summary>
    /// <param name="outNgramPath"></param>
    private void ExportNgram(string outNgramPath)
    {
        // write to file
        using TextWriter writer = new StreamWriter(
                new FileStream(outNgramPath, FileMode.Create, FileAccess.Write));
        // The header is rebuilt in ascending order of n, with a leading blank line and a blank
        // line after the counts.
        writer.Write("\n");
        writer.Write("\\data\\\n");
        foreach (var kv in mergedNgramCounts.OrderBy(x => x.Key))
        {
            writer.Write($"ngram {kv.Key}={kv.Value}\n");
        }

        writer.Write("\n");

        // Lines are joined with "\n" on every platform, and the body keeps the blank separators
        // saved by MergeNgram.
        writer.Write(string.Join("\n", mergedNgram));
        writer.Write("\n\\end\\\n");
    }

    // ===== Admin Update START =====
    /// <summary>
    /// Replace ngram entry, trying only the target keys from startIndex on
    /// </summary>
    /// <param name="ngramEntry"></param>
    /// <param name="nGram"></param>
    /// <returns></returns>
    // ===== Admin Update END =====
    private List<string> ReplaceNgramEntry(string ngramEntry, int nGram, int startIndex = 0)
    {
        // Collects every variant of one ARPA line: for each target key found in it, one line per
        // domain word with the key replaced, each followed by the variants that recursion produces
        // for the keys it still holds.
        List<string> newEntries = [];
        for (var k = startIndex; k < targetList.Count; k++)
        {
            var newKana = targetList[k];
            // A plain substring test, so a key also matches inside a longer word.
            if (!ngramEntry.Contains(newKana))
            {
                // 新しく語を追加しているので、対象の読みを含まなければスキップ
                continue;
            }

            var isWordEnding = false;   // 対象の語で終了しているか
            // Tested on the raw line, so this holds only when the key is the very last text, with
            // no back-off weight after it.
            if (ngramEntry.EndsWith(newKana))
            {
                isWordEnding = true;
            }

            var probs = probList[newKana];
            var newWords = newWordList[newKana];
            for (var i = 0; i < newWords.Count; i++)
            {
                // string.Replace swaps every occurrence of the key in the line.
                var newEntry = ngramEntry.Replace(newKana, newWords[i]);
                // The leading log10 probability must be followed by a tab; a line that uses spaces
                // there gives no match and is skipped with a warning.
                var log10P = Regex.Match(newEntry, @"^(\S+)\t");
                if (!log10P.Success)
                {
                    BuildLMLogger.Warn($"Invalid new word entry {newEntry}, ignored.");
                    continue;
                }

                var log10PValue = double.Parse(log10P.Groups[1].Value, CultureInfo.InvariantCulture);
                // Only unigrams, and higher-order entries that end in the key, get the weight;
                // other higher-order variants keep the original probability.
                if (1 == nGram || isWordEnding)
                {
                    // Unigramの場合はすべて追加
                    // （Unigram以上の場合は終端のものだけ
                    var loge = Math.Log(probs[i]);

                    // Math.Log gives -Infinity for 0, NaN for a negative weight and Infinity for
                    // +Infinity, so a weight must be positive and finite; one bad weight ends the
                    // whole run instead of being logged.
                    if (double.IsInfinity(loge) || double.IsNaN(loge))
                    {
                        throw new ArgumentOutOfRangeException($"Invalid weight parameter '{probs[i]}' in '{newWords[i]}'. Weight parameter must be greater than 0.");
                    }

                    // Adds log10 of the weight: -2.5 with weight 0.1 gives -2.5 + (-1) = -3.5,
                    // weight 1 leaves it unchanged, and weight 10 raises it to -1.5.
                    log10PValue += loge / Math.Log(10);
                }

                // ===== Admin Update START =====
                newEntry = $"{Math.Round(log10PValue, 6).ToString(CultureInfo.InvariantCulture)}\t{newEntry.Replace(log10P.Groups[0].Value, "")}";
                // ===== Admin Update END =====

                if (!newEntry.Contains(newKana))
                {
                    // 新規追加したエントリの読みを再度含む場合はスキップ
                    // （繰り返しのスキップ制御
                    BuildLMLogger.Debug($"Add new entry '{newEntry}' to N-Gram from '{ngramEntry}'.");
                    // Only variants free of the key are kept, which also stops the recursion,
                    // since a variant that still held the key would be expanded again without end.
                    newEntries.Add(newEntry);
                    // Recursion expands any later keys left in the new line at the same order, so
                    // an entry holding two keys yields their combinations; for unigrams the weight
                    // is added again at each level.
                    newEntries.AddRange(ReplaceNgramEntry(newEntry, nGram, k + 1));
                }
                else
                {
                    // Reached when the domain word string itself still contains the key's text.
                    BuildLMLogger.Warn($"New entry '{newEntry}' is already exist in N-Gram '{ngramEntry}', ignored.");
                }
            }
        }

        // An entry that contains no key gets an empty list, and the caller leaves the original
        // line alone.
        return newEntries;
    }

    /// <summary>
    /// Merge Lexicon
    /// </summary>
    /// <param name="baseLexiconPath"></param>
    /// <param name="outLexiconPath"></param>
    private void MergeLexicon(string baseLexiconPath, string outLexiconPath)
    {
        // File.Copy without the overwrite flag throws if the output lexicon already exists, and
        // the copy is complete before the append stream opens.
        File.Copy(baseLexiconPath, outLexiconPath);

        //# add domain_word
        using TextWriter writer = new StreamWriter(
                new FileStream(outLexiconPath, FileMode.Append, FileAccess.Write));
        // Lines are appended in targetList order, then in input order within each key.
        foreach (var key in targetList)
        {
            foreach (var newWord in newWordList[key])
            {
                // Part 1 of "surface+reading+tag" is the reading; '&' separates alternative
                // readings, and each one becomes its own lexicon line under the same word string.
                foreach (var strAdd in newWord.Split('+')[1].Split('&'))
                {
                    var toPhone = KanaToIpa(strAdd);
                    // Kept only if made of ASCII letters, colons and spaces alone, so any
                    // character no rule converts rejects the reading; a phoneme string starting
                    // with a colon, a length mark with no vowel before it, is also rejected.
                    if (Regex.IsMatch(toPhone, @"^[a-zA-Z: ]+$") && !Regex.IsMatch(toPhone, @"^\s*:"))
                    {
                        // Each line is the full word string, a space, then the phonemes, which
                        // begin with their own leading space.
                        writer.Write($"{newWord} {toPhone}\n");
                    }
                    else
                    {
                        BuildLMLogger.Warn($"Could not convert to phone from {strAdd}, ignored.");
                    }
                }
            }
        }
    }

    // ===== Admin Update START =====
    private static string KanaToIpa(string kana)
    {
        // Rules run in list order, each as a regex over the whole string, so earlier rules decide
        // what later ones see.
        var result = kana.ToUpperInvariant();
        foreach (var rule in KanaToIpaRules)
        {
            // Example: "かー" becomes " k aー" under the "か" rule and " k a:" under the later "ー"
            // rule. Pairs such as "きゃ" come before "き" so that the pair is converted as one sound.
            // The ASCII letter rules come before the kana rules, so letters emitted by kana rules
            // are not read again as spelled letters. Keys are patterns, so "^ー" strips only a
            // leading long mark and ":+" collapses repeated colons.
            result = Regex.Replace(result, rule.Key, rule.Value);
        }

        // Characters that no rule matches pass through unchanged, which is how MergeLexicon
        // detects readings it cannot convert.
        return result;
    }
    // ===== Admin Update END =====
}

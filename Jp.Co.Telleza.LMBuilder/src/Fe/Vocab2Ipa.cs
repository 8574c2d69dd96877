/*
 * Converts each kana reading in a vocabulary file into a space-separated phoneme string by running
 * it through one ordered table of regex rewrites, and writes the results to an output file.
 * Execute first loads a whitespace-separated word/reading file when a path is given. It then
 * streams the vocabulary lines through GraphemeToPhoneme straight into File.WriteAllLines, so each
 * line is read, converted and written in turn. Each input line has the form word+reading&reading,
 * and every reading that passes the rewrites and the final character check yields one output line.
 * The rewrite table kana2ipa is a static field built once and shared by every call, and its order
 * is part of its meaning.
 */
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// iTSでIPA辞書を作成するプログラム
    /// </summary>
    public static class Vocab2Ipa
    {
        /// <summary>
        /// iTSでIPA辞書を作成するプログラム
        /// </summary>
        /// <param name="infilePath">語彙ファイルのパス</param>
        /// <param name="dictionaryPath">ユーザ読み辞書のパス。無ければnull</param>
        /// <param name="outfilePath">音素変換された語彙ファイルの出力先</param>
        public static void Execute(string infilePath, string? dictionaryPath, string outfilePath)
        {
            // A null path skips the user dictionary and goes straight to conversion; this is the
            // only branch on the optional argument, so a dictionary path that is an empty string
            // is still treated as a path and passed on.
            IDictionary<string, ISet<string>> userDictionary = new Dictionary<string, ISet<string>>();
            if (dictionaryPath != null)
            {
                // Loading runs before the vocabulary is opened, so an unreadable or malformed
                // dictionary file throws here, before the output file is created or touched.
                userDictionary = LoadUserDictionary(dictionaryPath);
            }

            // Both File.ReadLines and the iterator method are lazy, so nothing is read or
            // converted on this line; the work starts only when the sequence is enumerated by the
            // write on the next line.
            var lines = GraphemeToPhoneme(File.ReadLines(infilePath), userDictionary);
            // WriteAllLines creates or overwrites the output file and then pulls converted lines
            // one at a time, so the whole vocabulary is never held in memory. A malformed input
            // line, such as one without '+', therefore throws during this call, after the output
            // file has already been opened for writing.
            File.WriteAllLines(outfilePath, lines);
        }

        /// <summary>
        /// Reads a file holding one word and one reading per line, separated by whitespace, into a
        /// map from each word to the set of its readings. For the lines "橋 はし", "箸 はし" and "橋 きょう"
        /// the result is {橋: {はし, きょう}, 箸: {はし}}. Any token after the second on a line is ignored.
        /// </summary>
        internal static IDictionary<string, ISet<string>> LoadUserDictionary(string dictionaryPath)
        {
            // The default string comparer is ordinal, so keys that differ only in case or in
            // full-width versus half-width forms are kept as separate entries.
            IDictionary<string, ISet<string>> dict = new Dictionary<string, ISet<string>>();

            // File.ReadLines streams the file one line at a time, and an empty file yields an
            // empty map.
            foreach (var line in File.ReadLines(dictionaryPath))
            {
                // Casting null to string[] selects the Split(string[], options) overload, in which
                // a null separator array means splitting on any whitespace. With
                // RemoveEmptyEntries, leading, trailing and repeated spaces or tabs produce no
                // empty tokens, so "  橋\t\tはし " gives exactly ["橋", "はし"].
                var fields = line.Split((string[]?)null, System.StringSplitOptions.RemoveEmptyEntries);
                // A line with fewer than two tokens, including a blank line, makes this indexing
                // throw IndexOutOfRangeException, which stops the whole load; tokens past the
                // second are dropped.
                var (word, kana) = (fields[0], fields[1]);

                // The first time a word appears, an empty set is created for it. Later lines for
                // the same word then add to that set instead of replacing it.
                if (!dict.ContainsKey(word))
                {
                    dict[word] = new HashSet<string>();
                }
                // HashSet.Add leaves the set unchanged when the reading is already present, so a
                // repeated word/reading line leaves a single entry and no error.
                dict[word].Add(kana);
            }

            // A new map is built and returned on each call; nothing is kept in the class between
            // calls.
            return dict;
        }

        /// <summary>
        /// 読みを音素列に変換し、行単位で返す。音素列に変換できない読みは出力しない
        /// </summary>
        private static IEnumerable<string> GraphemeToPhoneme(IEnumerable<string> lines, IDictionary<string, ISet<string>> userDictionary)
        {
            // Lines are pulled one at a time as the caller enumerates, and nothing carries over
            // from one line to the next.
            foreach (var line in lines)
            {
                // Splitting on '+' puts the text before the first '+' at index 0 and the reading
                // field at index 1. Anything after a second '+' is ignored. A line with no '+',
                // including an empty line, gives a one-element array, so buffer[1] throws
                // IndexOutOfRangeException.
                string[] buffer = line.Split("+");
                string word = buffer[0];
                // Readings are separated by '&', so "ねこ&にゃんこ" gives two readings. An empty
                // segment, from "&&", a trailing '&' or an empty reading field, becomes an empty
                // string that the final check later drops.
                // The user dictionary's readings of the word are added to those in the line.
                string[] kanaTexts = buffer[1].Split("&")
                    .Union(userDictionary.TryGetValue(word, out var userKana) ? userKana : new HashSet<string>()).ToArray();

                // Each reading is converted on its own and yields at most one output line, so an
                // input line with three usable readings produces three output lines.
                foreach (var kanaText in kanaTexts) {

                    // The raw reading is used without trimming. A space already present in it
                    // passes through every rule and also through the final check.
                    string normalizedText = kanaText;

                    // Rules run in list order, each over the whole current string, so each rule
                    // sees the output of every earlier one. For "きゃ", the きゃ rule produces " ky a"
                    // before the single き rule is reached. If き ran first, the result would be " k
                    // iゃ", and the later ゃ rule would turn that into " k i y a".
                    foreach (var (pattern, replacement) in kana2ipa)
                    {
                        // Regex.Replace substitutes every non-overlapping match from left to
                        // right, so "かか" becomes " k a k a" in one step. For "かーー", the か rule
                        // gives " k aーー", the ー rule gives " k a::", and the later ":+" rule
                        // collapses the run to " k a:".
                        normalizedText = pattern.Replace(normalizedText, replacement);
                    }

                    // In .NET, \w matches letters of any script, digits and connector punctuation
                    // such as underscore. A result is rejected only if it is empty or still
                    // contains some other character, such as a symbol or punctuation mark that no
                    // rule removed. For example, "ねこ!" ends as " n e k o!" and is dropped.
                    if (Regex.IsMatch(normalizedText, @"^[\w: ]+$"))
                    {
                        // The output copies the entire input line, including its '+' and '&'
                        // parts, then a space, then the phoneme string. Almost every replacement
                        // begins with a space, so the result usually contains two spaces, e.g.
                        // "猫+ねこ" yields "猫+ねこ  n e k o".
                        yield return line + " " + normalizedText;
                    }
                }
            }
        }

        /// <summary>
        /// Ordered rewrite rules applied from top to bottom by GraphemeToPhoneme; the order is the
        /// contract. ASCII letter rules come before any kana rule because kana replacements contain
        /// lowercase ASCII: if the "a" rule ran after か, " k a" would become " k e i". Two-kana
        /// combinations come before their single kana, "^ー" comes before the general ー rule so a
        /// leading long mark is deleted, and the colon clean-ups come last. Trace "らーめん": め gives
        /// "らー m eん", ら gives " r aー m eん", ん gives " r aー m e N", ー gives " r a: m e N".
        /// </summary>
        private static readonly IList<(Regex pattern, string replacement)> kana2ipa
            = new List<(Regex, string)>() {

                (new Regex(@"(・)", RegexOptions.Compiled), " "),

                (new Regex(@"ンー", RegexOptions.Compiled) ,                " N N"),
                (new Regex(@"—", RegexOptions.Compiled) ,                ":"),
                (new Regex(@"a", RegexOptions.Compiled) ,                "A"),
                (new Regex(@"b", RegexOptions.Compiled) ,                "B"),
                (new Regex(@"c", RegexOptions.Compiled) ,                "C"),
                (new Regex(@"d", RegexOptions.Compiled) ,                "D"),
                (new Regex(@"e", RegexOptions.Compiled) ,                "E"),
                (new Regex(@"f", RegexOptions.Compiled) ,                "F"),
                (new Regex(@"g", RegexOptions.Compiled) ,                "G"),
                (new Regex(@"h", RegexOptions.Compiled) ,                "H"),
                (new Regex(@"i", RegexOptions.Compiled) ,                "I"),
                (new Regex(@"j", RegexOptions.Compiled) ,                "J"),
                (new Regex(@"k", RegexOptions.Compiled) ,                "K"),
                (new Regex(@"l", RegexOptions.Compiled) ,                "L"),
                (new Regex(@"m", RegexOptions.Compiled) ,                "M"),
                (new Regex(@"n", RegexOptions.Compiled) ,                "N"),
                (new Regex(@"o", RegexOptions.Compiled) ,                "O"),
                (new Regex(@"p", RegexOptions.Compiled) ,                "P"),
                (new Regex(@"q", RegexOptions.Compiled) ,                "Q"),
                (new Regex(@"r", RegexOptions.Compiled) ,                "R"),
                (new Regex(@"s", RegexOptions.Compiled) ,                "S"),
                (new Regex(@"t", RegexOptions.Compiled) ,                "T"),
                (new Regex(@"u", RegexOptions.Compiled) ,                "U"),
                (new Regex(@"v", RegexOptions.Compiled) ,                "V"),
                (new Regex(@"w", RegexOptions.Compiled) ,                "W"),
                (new Regex(@"x", RegexOptions.Compiled) ,                "X"),
                (new Regex(@"y", RegexOptions.Compiled) ,                "Y"),
                (new Regex(@"z", RegexOptions.Compiled) ,                "Z"),

                (new Regex(@"A", RegexOptions.Compiled) ,                " e i"),
                (new Regex(@"B", RegexOptions.Compiled) ,                " b i:"),
                (new Regex(@"C", RegexOptions.Compiled) ,                " sh i:"),
                (new Regex(@"D", RegexOptions.Compiled) ,                " d i:"),
                (new Regex(@"E", RegexOptions.Compiled) ,                " i:"),
                (new Regex(@"F", RegexOptions.Compiled) ,                " e h u"),
                (new Regex(@"G", RegexOptions.Compiled) ,                " g i:"),
                (new Regex(@"H", RegexOptions.Compiled) ,                " e q ch i"),
                (new Regex(@"I", RegexOptions.Compiled) ,                " a i"),
                (new Regex(@"J", RegexOptions.Compiled) ,                " j e:"),
                (new Regex(@"K", RegexOptions.Compiled) ,                " k e:"),
                (new Regex(@"L", RegexOptions.Compiled) ,                " e r u"),
                (new Regex(@"M", RegexOptions.Compiled) ,                " e m u"),
                (new Regex(@"N", RegexOptions.Compiled) ,                " e n u"),
                (new Regex(@"O", RegexOptions.Compiled) ,                " o:"),
                (new Regex(@"P", RegexOptions.Compiled) ,                " p i:"),
                (new Regex(@"Q", RegexOptions.Compiled) ,                " ky u:"),
                (new Regex(@"R", RegexOptions.Compiled) ,                " a: r u"),
                (new Regex(@"S", RegexOptions.Compiled) ,                " e s u"),
                (new Regex(@"T", RegexOptions.Compiled) ,                " t i:"),
                (new Regex(@"U", RegexOptions.Compiled) ,                " y u:"),
                (new Regex(@"V", RegexOptions.Compiled) ,                " b u i"),
                (new Regex(@"W", RegexOptions.Compiled) ,                " d a b u ry u"),
                (new Regex(@"X", RegexOptions.Compiled) ,                " e q k u s u"),
                (new Regex(@"Y", RegexOptions.Compiled) ,                " w a i"),
                (new Regex(@"Z", RegexOptions.Compiled) ,                " z e q t o"),

                (new Regex(@"、", RegexOptions.Compiled) ,                ""),
                (new Regex(@"^ー", RegexOptions.Compiled) ,                ""),

                (new Regex(@"つぁ", RegexOptions.Compiled) ,             " ts u a"),
                (new Regex(@"くぁ", RegexOptions.Compiled) ,             " k u a"),

                (new Regex(@"でぃ", RegexOptions.Compiled) ,             " d i"),
                (new Regex(@"てぃ", RegexOptions.Compiled) ,             " t i"),
                (new Regex(@"すぃ", RegexOptions.Compiled) ,             " s i"),
                (new Regex(@"ずぃ", RegexOptions.Compiled) ,             " z i"),

                (new Regex(@"きゃ", RegexOptions.Compiled) ,             " ky a"),
                (new Regex(@"きゅ", RegexOptions.Compiled) ,             " ky u"),
                (new Regex(@"きょ", RegexOptions.Compiled) ,             " ky o"),

                (new Regex(@"しゃ", RegexOptions.Compiled) ,             " sh a"),
                (new Regex(@"しゅ", RegexOptions.Compiled) ,             " sh u"),
                (new Regex(@"しぇ", RegexOptions.Compiled) ,             " sh e"),
                (new Regex(@"しょ", RegexOptions.Compiled) ,             " sh o"),

                (new Regex(@"ちゃ", RegexOptions.Compiled) ,             " ch a"),
                (new Regex(@"ちゅ", RegexOptions.Compiled) ,             " ch u"),
                (new Regex(@"ちぇ", RegexOptions.Compiled) ,             " ch e"),
                (new Regex(@"ちょ", RegexOptions.Compiled) ,             " ch o"),

                (new Regex(@"にゃ", RegexOptions.Compiled) ,             " ny a"),
                (new Regex(@"にゅ", RegexOptions.Compiled) ,             " ny u"),
                (new Regex(@"にょ", RegexOptions.Compiled) ,             " ny o"),

                (new Regex(@"ひゃ", RegexOptions.Compiled) ,             " hy a"),
                (new Regex(@"ひゅ", RegexOptions.Compiled) ,             " hy u"),
                (new Regex(@"ひょ", RegexOptions.Compiled) ,             " hy o"),

                (new Regex(@"みゃ", RegexOptions.Compiled) ,             " my a"),
                (new Regex(@"みゅ", RegexOptions.Compiled) ,             " my u"),
                (new Regex(@"みょ", RegexOptions.Compiled) ,             " my o"),

                (new Regex(@"りゃ", RegexOptions.Compiled) ,             " ry a"),
                (new Regex(@"りゅ", RegexOptions.Compiled) ,             " ry u"),
                (new Regex(@"りょ", RegexOptions.Compiled) ,             " ry o"),

                (new Regex(@"ぎゃ", RegexOptions.Compiled) ,             " gy a"),
                (new Regex(@"ぎゅ", RegexOptions.Compiled) ,             " gy u"),
                (new Regex(@"ぎょ", RegexOptions.Compiled) ,             " gy o"),

                (new Regex(@"じゃ", RegexOptions.Compiled) ,             " j a"),
                (new Regex(@"ぢゃ", RegexOptions.Compiled) ,             " j a"),
                (new Regex(@"じゅ", RegexOptions.Compiled) ,             " j u"),
                (new Regex(@"じぇ", RegexOptions.Compiled) ,             " j e"),
                (new Regex(@"じょ", RegexOptions.Compiled) ,             " j o"),

                (new Regex(@"びゃ", RegexOptions.Compiled) ,             " by a"),
                (new Regex(@"びゅ", RegexOptions.Compiled) ,             " by u"),
                (new Regex(@"びょ", RegexOptions.Compiled) ,             " by o"),

                (new Regex(@"ぴゃ", RegexOptions.Compiled) ,             " py a"),
                (new Regex(@"ぴゅ", RegexOptions.Compiled) ,             " py u"),
                (new Regex(@"ぴょ", RegexOptions.Compiled) ,             " py o"),

                (new Regex(@"うぃ", RegexOptions.Compiled) ,             " w i"),
                (new Regex(@"うぇ", RegexOptions.Compiled) ,             " w e"),
                (new Regex(@"うぉ", RegexOptions.Compiled) ,             " w o"),

                (new Regex(@"ふぁ", RegexOptions.Compiled) ,             " f a"),
                (new Regex(@"ふぃ", RegexOptions.Compiled) ,             " f i"),
                (new Regex(@"ふぇ", RegexOptions.Compiled) ,             " f e"),
                (new Regex(@"ふぉ", RegexOptions.Compiled) ,             " f o"),

                (new Regex(@"う゛ぁ", RegexOptions.Compiled) ,           " b u a"),
                (new Regex(@"う゛ぃ", RegexOptions.Compiled) ,           " b u i"),
                (new Regex(@"う゛ぅ", RegexOptions.Compiled) ,           " b u:"),
                (new Regex(@"う゛ぇ", RegexOptions.Compiled) ,           " b u e"),
                (new Regex(@"う゛ぉ", RegexOptions.Compiled) ,           " b u o"),

                (new Regex(@"あ", RegexOptions.Compiled) ,               " a"),
                (new Regex(@"い", RegexOptions.Compiled) ,               " i"),
                (new Regex(@"う", RegexOptions.Compiled) ,               " u"),
                (new Regex(@"え", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"お", RegexOptions.Compiled) ,               " o"),

                (new Regex(@"か", RegexOptions.Compiled) ,               " k a"),
                (new Regex(@"き", RegexOptions.Compiled) ,               " k i"),
                (new Regex(@"く", RegexOptions.Compiled) ,               " k u"),
                (new Regex(@"け", RegexOptions.Compiled) ,               " k e"),
                (new Regex(@"こ", RegexOptions.Compiled) ,               " k o"),

                (new Regex(@"さ", RegexOptions.Compiled) ,               " s a"),
                (new Regex(@"し", RegexOptions.Compiled) ,               " sh i"),
                (new Regex(@"す", RegexOptions.Compiled) ,               " s u"),
                (new Regex(@"せ", RegexOptions.Compiled) ,               " s e"),
                (new Regex(@"そ", RegexOptions.Compiled) ,               " s o"),

                (new Regex(@"た", RegexOptions.Compiled) ,               " t a"),
                (new Regex(@"ち", RegexOptions.Compiled) ,               " ch i"),
                (new Regex(@"つ", RegexOptions.Compiled) ,               " ts u"),
                (new Regex(@"て", RegexOptions.Compiled) ,               " t e"),
                (new Regex(@"と", RegexOptions.Compiled) ,               " t o"),

                (new Regex(@"な", RegexOptions.Compiled) ,               " n a"),
                (new Regex(@"に", RegexOptions.Compiled) ,               " n i"),
                (new Regex(@"ぬ", RegexOptions.Compiled) ,               " n u"),
                (new Regex(@"ね", RegexOptions.Compiled) ,               " n e"),
                (new Regex(@"の", RegexOptions.Compiled) ,               " n o"),

                (new Regex(@"は", RegexOptions.Compiled) ,               " h a"),
                (new Regex(@"ひ", RegexOptions.Compiled) ,               " h i"),
                (new Regex(@"ふ", RegexOptions.Compiled) ,               " f u"),
                (new Regex(@"へ", RegexOptions.Compiled) ,               " h e"),
                (new Regex(@"ほ", RegexOptions.Compiled) ,               " h o"),

                (new Regex(@"ま", RegexOptions.Compiled) ,               " m a"),
                (new Regex(@"み", RegexOptions.Compiled) ,               " m i"),
                (new Regex(@"む", RegexOptions.Compiled) ,               " m u"),
                (new Regex(@"め", RegexOptions.Compiled) ,               " m e"),
                (new Regex(@"も", RegexOptions.Compiled) ,               " m o"),

                (new Regex(@"ら", RegexOptions.Compiled) ,               " r a"),
                (new Regex(@"り", RegexOptions.Compiled) ,               " r i"),
                (new Regex(@"る", RegexOptions.Compiled) ,               " r u"),
                (new Regex(@"れ", RegexOptions.Compiled) ,               " r e"),
                (new Regex(@"ろ", RegexOptions.Compiled) ,               " r o"),

                (new Regex(@"が", RegexOptions.Compiled) ,               " g a"),
                (new Regex(@"ぎ", RegexOptions.Compiled) ,               " g i"),
                (new Regex(@"ぐ", RegexOptions.Compiled) ,               " g u"),
                (new Regex(@"げ", RegexOptions.Compiled) ,               " g e"),
                (new Regex(@"ご", RegexOptions.Compiled) ,               " g o"),

                (new Regex(@"ざ", RegexOptions.Compiled) ,               " z a"),
                (new Regex(@"じ", RegexOptions.Compiled) ,               " j i"),
                (new Regex(@"ず", RegexOptions.Compiled) ,               " z u"),
                (new Regex(@"ぜ", RegexOptions.Compiled) ,               " z e"),
                (new Regex(@"ぞ", RegexOptions.Compiled) ,               " z o"),

                (new Regex(@"だ", RegexOptions.Compiled) ,               " d a"),
                (new Regex(@"ぢ", RegexOptions.Compiled) ,               " j i"),
                (new Regex(@"づ", RegexOptions.Compiled) ,               " z u"),
                (new Regex(@"で", RegexOptions.Compiled) ,               " d e"),
                (new Regex(@"ど", RegexOptions.Compiled) ,               " d o"),

                (new Regex(@"ば", RegexOptions.Compiled) ,               " b a"),
                (new Regex(@"び", RegexOptions.Compiled) ,               " b i"),
                (new Regex(@"ぶ", RegexOptions.Compiled) ,               " b u"),
                (new Regex(@"べ", RegexOptions.Compiled) ,               " b e"),
                (new Regex(@"ぼ", RegexOptions.Compiled) ,               " b o"),

                (new Regex(@"ぱ", RegexOptions.Compiled) ,               " p a"),
                (new Regex(@"ぴ", RegexOptions.Compiled) ,               " p i"),
                (new Regex(@"ぷ", RegexOptions.Compiled) ,               " p u"),
                (new Regex(@"ぺ", RegexOptions.Compiled) ,               " p e"),
                (new Regex(@"ぽ", RegexOptions.Compiled) ,               " p o"),

                (new Regex(@"や", RegexOptions.Compiled) ,               " y a"),
                (new Regex(@"ゆ", RegexOptions.Compiled) ,               " y u"),
                (new Regex(@"よ", RegexOptions.Compiled) ,               " y o"),
                (new Regex(@"わ", RegexOptions.Compiled) ,               " w a"),

                (new Regex(@"ん", RegexOptions.Compiled) ,               " N"),
                (new Regex(@"っ", RegexOptions.Compiled) ,               " q"),
                (new Regex(@"ー", RegexOptions.Compiled) ,               ":"),
                (new Regex(@"ゐ", RegexOptions.Compiled) ,               " i"),
                (new Regex(@"を", RegexOptions.Compiled) ,               " o"),

                (new Regex(@"ツァ", RegexOptions.Compiled) ,             " ts u a"),
                (new Regex(@"ディ", RegexOptions.Compiled) ,             " d i"),
                (new Regex(@"ティ", RegexOptions.Compiled) ,             " t i"),
                (new Regex(@"スィ", RegexOptions.Compiled) ,             " s i"),
                (new Regex(@"ズィ", RegexOptions.Compiled) ,             " z i"),

                (new Regex(@"キャ", RegexOptions.Compiled) ,             " ky a"),
                (new Regex(@"キュ", RegexOptions.Compiled) ,             " ky u"),
                (new Regex(@"キョ", RegexOptions.Compiled) ,             " ky o"),

                (new Regex(@"シャ", RegexOptions.Compiled) ,             " sh a"),
                (new Regex(@"シュ", RegexOptions.Compiled) ,             " sh u"),
                (new Regex(@"シェ", RegexOptions.Compiled) ,             " sh e"),
                (new Regex(@"ショ", RegexOptions.Compiled) ,             " sh o"),

                (new Regex(@"チャ", RegexOptions.Compiled) ,             " ch a"),
                (new Regex(@"チュ", RegexOptions.Compiled) ,             " ch u"),
                (new Regex(@"チェ", RegexOptions.Compiled) ,             " ch e"),
                (new Regex(@"チョ", RegexOptions.Compiled) ,             " ch o"),

                (new Regex(@"ニャ", RegexOptions.Compiled) ,             " ny a"),
                (new Regex(@"ニュ", RegexOptions.Compiled) ,             " ny u"),
                (new Regex(@"ニョ", RegexOptions.Compiled) ,             " ny o"),

                (new Regex(@"ヒャ", RegexOptions.Compiled) ,             " hy a"),
                (new Regex(@"ヒュ", RegexOptions.Compiled) ,             " hy u"),
                (new Regex(@"ヒョ", RegexOptions.Compiled) ,             " hy o"),

                (new Regex(@"ミャ", RegexOptions.Compiled) ,             " my a"),
                (new Regex(@"ミュ", RegexOptions.Compiled) ,             " my u"),
                (new Regex(@"ミョ", RegexOptions.Compiled) ,             " my o"),

                (new Regex(@"リャ", RegexOptions.Compiled) ,             " ry a"),
                (new Regex(@"リュ", RegexOptions.Compiled) ,             " ry u"),
                (new Regex(@"リョ", RegexOptions.Compiled) ,             " ry o"),

                (new Regex(@"ギャ", RegexOptions.Compiled) ,             " gy a"),
                (new Regex(@"ギュ", RegexOptions.Compiled) ,             " gy u"),
                (new Regex(@"ギョ", RegexOptions.Compiled) ,             " gy o"),

                (new Regex(@"ジャ", RegexOptions.Compiled) ,             " j a"),
                (new Regex(@"ヂャ", RegexOptions.Compiled) ,             " j a"),
                (new Regex(@"ジュ", RegexOptions.Compiled) ,             " j u"),
                (new Regex(@"ジェ", RegexOptions.Compiled) ,             " j e"),
                (new Regex(@"ジョ", RegexOptions.Compiled) ,             " j o"),

                (new Regex(@"ビャ", RegexOptions.Compiled) ,             " by a"),
                (new Regex(@"ビュ", RegexOptions.Compiled) ,             " by u"),
                (new Regex(@"ビョ", RegexOptions.Compiled) ,             " by o"),

                (new Regex(@"ピャ", RegexOptions.Compiled) ,             " py a"),
                (new Regex(@"ピュ", RegexOptions.Compiled) ,             " py u"),
                (new Regex(@"ピョ", RegexOptions.Compiled) ,             " py o"),

                (new Regex(@"ウィ", RegexOptions.Compiled) ,             " w i"),
                (new Regex(@"ウェ", RegexOptions.Compiled) ,             " w e"),
                (new Regex(@"ウォ", RegexOptions.Compiled) ,             " w o"),

                (new Regex(@"ファ", RegexOptions.Compiled) ,             " f a"),
                (new Regex(@"フィ", RegexOptions.Compiled) ,             " f i"),
                (new Regex(@"フェ", RegexOptions.Compiled) ,             " f e"),
                (new Regex(@"フォ", RegexOptions.Compiled) ,             " f o"),

                (new Regex(@"デュ", RegexOptions.Compiled) ,             " d u"),

                (new Regex(@"ヴィ", RegexOptions.Compiled) ,             " b i"),
                (new Regex(@"ツァ", RegexOptions.Compiled) ,             " ts a"),
                (new Regex(@"ドゥ", RegexOptions.Compiled) ,             " d u"),
                (new Regex(@"トゥ", RegexOptions.Compiled) ,             " t u"),

                (new Regex(@"ツィ", RegexOptions.Compiled) ,             " t i"),
                (new Regex(@"テュ", RegexOptions.Compiled) ,             " ch u"),
                (new Regex(@"ツェ", RegexOptions.Compiled) ,             " ch e"),
                (new Regex(@"ツィ", RegexOptions.Compiled) ,             " ch i"),

                (new Regex(@"フュ", RegexOptions.Compiled) ,             " f u"),

                (new Regex(@"イェ", RegexOptions.Compiled) ,             " i e"),
                (new Regex(@"ウォ", RegexOptions.Compiled) ,             " u o"),
                (new Regex(@"ウヮ", RegexOptions.Compiled) ,             " u w a"),

                (new Regex(@"ア", RegexOptions.Compiled) ,               " a"),
                (new Regex(@"イ", RegexOptions.Compiled) ,               " i"),
                (new Regex(@"ウ", RegexOptions.Compiled) ,               " u"),
                (new Regex(@"エ", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"オ", RegexOptions.Compiled) ,               " o"),

                (new Regex(@"カ", RegexOptions.Compiled) ,               " k a"),
                (new Regex(@"キ", RegexOptions.Compiled) ,               " k i"),
                (new Regex(@"ク", RegexOptions.Compiled) ,               " k u"),
                (new Regex(@"ケ", RegexOptions.Compiled) ,               " k e"),
                (new Regex(@"コ", RegexOptions.Compiled) ,               " k o"),

                (new Regex(@"サ", RegexOptions.Compiled) ,               " s a"),
                (new Regex(@"シ", RegexOptions.Compiled) ,               " sh i"),
                (new Regex(@"ス", RegexOptions.Compiled) ,               " s u"),
                (new Regex(@"セ", RegexOptions.Compiled) ,               " s e"),
                (new Regex(@"ソ", RegexOptions.Compiled) ,               " s o"),

                (new Regex(@"タ", RegexOptions.Compiled) ,               " t a"),
                (new Regex(@"チ", RegexOptions.Compiled) ,               " ch i"),
                (new Regex(@"ツ", RegexOptions.Compiled) ,               " ts u"),
                (new Regex(@"テ", RegexOptions.Compiled) ,               " t e"),
                (new Regex(@"ト", RegexOptions.Compiled) ,               " t o"),

                (new Regex(@"ナ", RegexOptions.Compiled) ,               " n a"),
                (new Regex(@"ニ", RegexOptions.Compiled) ,               " n i"),
                (new Regex(@"ヌ", RegexOptions.Compiled) ,               " n u"),
                (new Regex(@"ネ", RegexOptions.Compiled) ,               " n e"),
                (new Regex(@"ノ", RegexOptions.Compiled) ,               " n o"),

                (new Regex(@"ハ", RegexOptions.Compiled) ,               " h a"),
                (new Regex(@"ヒ", RegexOptions.Compiled) ,               " h i"),
                (new Regex(@"フ", RegexOptions.Compiled) ,               " f u"),
                (new Regex(@"ヘ", RegexOptions.Compiled) ,               " h e"),
                (new Regex(@"ホ", RegexOptions.Compiled) ,               " h o"),

                (new Regex(@"マ", RegexOptions.Compiled) ,               " m a"),
                (new Regex(@"ミ", RegexOptions.Compiled) ,               " m i"),
                (new Regex(@"ム", RegexOptions.Compiled) ,               " m u"),
                (new Regex(@"メ", RegexOptions.Compiled) ,               " m e"),
                (new Regex(@"モ", RegexOptions.Compiled) ,               " m o"),

                (new Regex(@"ラ", RegexOptions.Compiled) ,               " r a"),
                (new Regex(@"リ", RegexOptions.Compiled) ,               " r i"),
                (new Regex(@"ル", RegexOptions.Compiled) ,               " r u"),
                (new Regex(@"レ", RegexOptions.Compiled) ,               " r e"),
                (new Regex(@"ロ", RegexOptions.Compiled) ,               " r o"),

                (new Regex(@"ガ", RegexOptions.Compiled) ,               " g a"),
                (new Regex(@"ギ", RegexOptions.Compiled) ,               " g i"),
                (new Regex(@"グ", RegexOptions.Compiled) ,               " g u"),
                (new Regex(@"ゲ", RegexOptions.Compiled) ,               " g e"),
                (new Regex(@"ゴ", RegexOptions.Compiled) ,               " g o"),

                (new Regex(@"ザ", RegexOptions.Compiled) ,               " z a"),
                (new Regex(@"ジ", RegexOptions.Compiled) ,               " j i"),
                (new Regex(@"ズ", RegexOptions.Compiled) ,               " z u"),
                (new Regex(@"ゼ", RegexOptions.Compiled) ,               " z e"),
                (new Regex(@"ゾ", RegexOptions.Compiled) ,               " z o"),

                (new Regex(@"ダ", RegexOptions.Compiled) ,               " d a"),
                (new Regex(@"ヂ", RegexOptions.Compiled) ,               " j i"),
                (new Regex(@"ヅ", RegexOptions.Compiled) ,               " z u"),
                (new Regex(@"デ", RegexOptions.Compiled) ,               " d e"),
                (new Regex(@"ド", RegexOptions.Compiled) ,               " d o"),

                (new Regex(@"バ", RegexOptions.Compiled) ,               " b a"),
                (new Regex(@"ビ", RegexOptions.Compiled) ,               " b i"),
                (new Regex(@"ブ", RegexOptions.Compiled) ,               " b u"),
                (new Regex(@"ベ", RegexOptions.Compiled) ,               " b e"),
                (new Regex(@"ボ", RegexOptions.Compiled) ,               " b o"),

                (new Regex(@"パ", RegexOptions.Compiled) ,               " p a"),
                (new Regex(@"ピ", RegexOptions.Compiled) ,               " p i"),
                (new Regex(@"プ", RegexOptions.Compiled) ,               " p u"),
                (new Regex(@"ペ", RegexOptions.Compiled) ,               " p e"),
                (new Regex(@"ポ", RegexOptions.Compiled) ,               " p o"),

                (new Regex(@"ヤ", RegexOptions.Compiled) ,               " y a"),
                (new Regex(@"ユ", RegexOptions.Compiled) ,               " y u"),
                (new Regex(@"ヨ", RegexOptions.Compiled) ,               " y o"),
                (new Regex(@"ワ", RegexOptions.Compiled) ,               " w a"),

                (new Regex(@"ン", RegexOptions.Compiled) ,               " N"),
                (new Regex(@"ッ", RegexOptions.Compiled) ,               " q"),
                (new Regex(@"ー", RegexOptions.Compiled) ,               ":"),
                (new Regex(@"ゑ", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"ゝ", RegexOptions.Compiled) ,               ""),
                (new Regex(@"ゞ", RegexOptions.Compiled) ,               ""),

                (new Regex(@"ヰ", RegexOptions.Compiled) ,               " i"),
                (new Regex(@"ゎ", RegexOptions.Compiled) ,               ""),
                (new Regex(@"ヽ", RegexOptions.Compiled) ,               ""),
                (new Regex(@"ヾ", RegexOptions.Compiled) ,               ""),
                (new Regex(@"「", RegexOptions.Compiled) ,               ""),
                (new Regex(@"」", RegexOptions.Compiled) ,               ""),
                (new Regex(@"ヶ", RegexOptions.Compiled) ,               ""),
                (new Regex(@"ヲ", RegexOptions.Compiled) ,               " o"),
                (new Regex(@"ヴ", RegexOptions.Compiled) ,               " b u"),
                (new Regex(@"ァ", RegexOptions.Compiled) ,               " a"),
                (new Regex(@"ィ", RegexOptions.Compiled) ,               " i"),

                (new Regex(@"ゥ", RegexOptions.Compiled) ,               " u"),
                (new Regex(@"ェ", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"ォ", RegexOptions.Compiled) ,               " o"),
                (new Regex(@"ヮ", RegexOptions.Compiled) ,               " w a"),

                (new Regex(@"ぁ", RegexOptions.Compiled) ,               " a"),
                (new Regex(@"ぃ", RegexOptions.Compiled) ,               " i"),
                (new Regex(@"ぅ", RegexOptions.Compiled) ,               " u"),
                (new Regex(@"ぇ", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"ぉ", RegexOptions.Compiled) ,               " o"),

                (new Regex(@"ゃ", RegexOptions.Compiled) ,               " y a"),
                (new Regex(@"ゅ", RegexOptions.Compiled) ,               " y u"),
                (new Regex(@"ょ", RegexOptions.Compiled) ,               " y o"),
                (new Regex(@"ャ", RegexOptions.Compiled) ,               " y a"),
                (new Regex(@"ュ", RegexOptions.Compiled) ,               " y u"),
                (new Regex(@"ョ", RegexOptions.Compiled) ,               " y o"),

                (new Regex(@"Ａ", RegexOptions.Compiled) ,               " e i"),
                (new Regex(@"Ｂ", RegexOptions.Compiled) ,               " b i:"),
                (new Regex(@"Ｃ", RegexOptions.Compiled) ,               " sh i:"),
                (new Regex(@"Ｄ", RegexOptions.Compiled) ,               " d i:"),
                (new Regex(@"Ｅ", RegexOptions.Compiled) ,               " i:"),
                (new Regex(@"Ｆ", RegexOptions.Compiled) ,               " e h u"),
                (new Regex(@"Ｇ", RegexOptions.Compiled) ,               " g i:"),
                (new Regex(@"Ｈ", RegexOptions.Compiled) ,               " e q ch i"),
                (new Regex(@"Ｉ", RegexOptions.Compiled) ,               " a i"),
                (new Regex(@"Ｊ", RegexOptions.Compiled) ,               " j e:"),
                (new Regex(@"Ｋ", RegexOptions.Compiled) ,               " k e:"),
                (new Regex(@"Ｌ", RegexOptions.Compiled) ,               " e r u"),
                (new Regex(@"Ｍ", RegexOptions.Compiled) ,               " e m u"),
                (new Regex(@"Ｎ", RegexOptions.Compiled) ,               " e n u"),
                (new Regex(@"Ｏ", RegexOptions.Compiled) ,               " o:"),
                (new Regex(@"Ｐ", RegexOptions.Compiled) ,               " p i:"),
                (new Regex(@"Ｑ", RegexOptions.Compiled) ,               " ky u:"),
                (new Regex(@"Ｒ", RegexOptions.Compiled) ,               " a: r u"),
                (new Regex(@"Ｓ", RegexOptions.Compiled) ,               " e s u"),
                (new Regex(@"Ｔ", RegexOptions.Compiled) ,               " t i:"),
                (new Regex(@"Ｕ", RegexOptions.Compiled) ,               " y u:"),
                (new Regex(@"Ｖ", RegexOptions.Compiled) ,               " b u i"),
                (new Regex(@"Ｗ", RegexOptions.Compiled) ,               " d a b u ry u"),
                (new Regex(@"Ｘ", RegexOptions.Compiled) ,               " e q k u s u"),
                (new Regex(@"Ｙ", RegexOptions.Compiled) ,               " w a i"),
                (new Regex(@"Ｚ", RegexOptions.Compiled) ,               " z e q t o"),

                (new Regex(@"ａ", RegexOptions.Compiled) ,               " e i"),
                (new Regex(@"ｂ", RegexOptions.Compiled) ,               " b i:"),
                (new Regex(@"ｃ", RegexOptions.Compiled) ,               " sh i:"),
                (new Regex(@"ｄ", RegexOptions.Compiled) ,               " d i:"),
                (new Regex(@"ｅ", RegexOptions.Compiled) ,               " i:"),
                (new Regex(@"ｆ", RegexOptions.Compiled) ,               " e h u"),
                (new Regex(@"ｇ", RegexOptions.Compiled) ,               " g i:"),
                (new Regex(@"ｈ", RegexOptions.Compiled) ,               " e q ch i"),
                (new Regex(@"ｉ", RegexOptions.Compiled) ,               " a i"),
                (new Regex(@"ｊ", RegexOptions.Compiled) ,               " j e:"),
                (new Regex(@"ｋ", RegexOptions.Compiled) ,               " k e:"),
                (new Regex(@"ｌ", RegexOptions.Compiled) ,               " e r u"),
                (new Regex(@"ｍ", RegexOptions.Compiled) ,               " e m u"),
                (new Regex(@"ｎ", RegexOptions.Compiled) ,               " e n u"),
                (new Regex(@"ｏ", RegexOptions.Compiled) ,               " o:"),
                (new Regex(@"ｐ", RegexOptions.Compiled) ,               " p i:"),
                (new Regex(@"ｑ", RegexOptions.Compiled) ,               " ky u:"),
                (new Regex(@"ｒ", RegexOptions.Compiled) ,               " a: r u"),
                (new Regex(@"ｓ", RegexOptions.Compiled) ,               " e s u"),
                (new Regex(@"ｔ", RegexOptions.Compiled) ,               " t i:"),
                (new Regex(@"ｕ", RegexOptions.Compiled) ,               " y u:"),
                (new Regex(@"ｖ", RegexOptions.Compiled) ,               " b u i"),
                (new Regex(@"ｗ", RegexOptions.Compiled) ,               " d a b u ry u"),
                (new Regex(@"ｘ", RegexOptions.Compiled) ,               " e q k u s u"),
                (new Regex(@"ｙ", RegexOptions.Compiled) ,               " w a i"),
                (new Regex(@"ｚ", RegexOptions.Compiled) ,               " z e q t o"),

                (new Regex(@"ヱ", RegexOptions.Compiled) ,               ""),
                (new Regex(@":+", RegexOptions.Compiled) ,               ":"),
                (new Regex(@"・", RegexOptions.Compiled) ,               ""),
                (new Regex(@"．", RegexOptions.Compiled) ,               ""),
                (new Regex(@",", RegexOptions.Compiled) ,                ""),
                (new Regex(@"，", RegexOptions.Compiled) ,               ""),
                (new Regex(@"、", RegexOptions.Compiled) ,               ""),
                (new Regex(@"N:", RegexOptions.Compiled) ,               ""),
                (new Regex(@",", RegexOptions.Compiled) ,                ""),
                (new Regex(@"\.", RegexOptions.Compiled) ,                ""),
                (new Regex(@"e、", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"a、", RegexOptions.Compiled) ,               " a"),
                (new Regex(@"e,", RegexOptions.Compiled) ,               " e"),
                (new Regex(@"a,", RegexOptions.Compiled) ,               " a"),
                (new Regex(@" q:", RegexOptions.Compiled) ,              ":"),
            };
    }
}

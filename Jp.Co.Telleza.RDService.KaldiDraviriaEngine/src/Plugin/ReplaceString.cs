/*
 * Rewrites a recognition result JSON by applying an ordered list of regex rules, read once at
 * construction, to each context's top text and to its alternative hypotheses. Apply deserializes
 * the response and runs each rule over every context's Text. Only when that text matches does it
 * also touch the alternatives, where ReplaceAsrNBestWords carries the change into the per-word
 * entries before rewriting the alternative's own text. The rule list is shared by all calls and
 * never modified here. Any exception during parsing or replacement makes Apply return its input
 * string unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Plugin.ReplaceString;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    public class ReplaceString : IResultPlugin
    {
        /// <summary>
        /// Rules loaded by the constructor. If the config file could not be read, Config inside it
        /// stays null and every Apply call ends in the catch block.
        /// </summary>
        private Replacer Replacer { get; }
        public ReplaceString()
        {
            RDLogger.Debug("ReplaceString Plugin Started.");
            // The config file name is fixed; only the directory comes from
            // IResultPlugin.PluginDir.
            string path = Path.Join(IResultPlugin.PluginDir, "ReplaceStringConfig.json");
            this.Replacer = new Replacer(path);
            return;

        }

        public string Apply(string json)
        {
            // Overwritten on both paths, so the return always carries either the re-serialized
            // response or the original input.
            string res = "";
            try
            {
                RDLogger.Debug("ReplaceString Plugin Apply Begin");

                KaldiDraviriaResponse response = JsonIO.JsonToObject<KaldiDraviriaResponse>(json);

                for (var i = 0; i < response.Contexts.Count; ++i)
                {
                    // Rules run in list order, and each one sees the text as the rules before it
                    // left it.
                    foreach (var conf in Replacer.Config)
                    {
                        // Matches are found on the context text as it stands now; their count
                        // decides how many single replacements follow.
                        var matches = Regex.Matches(response.Contexts[i].Text, conf.Source);
                        if (0 < matches.Count)
                        {
                            for (var j = 0; j < matches.Count; j++)
                            {
                                RDLogger.Debug("Matches match[" + j + "].Value:" + matches[j].Value + " Index:" + matches[j].Index + " Length:" + matches[j].Length);
                            }
                            Regex sourceRegex = new Regex(conf.Source);
                            // One left-to-right pass replaces every match found, so inserted text
                            // is not searched again: with Source "foo" and Destination "bar",
                            // "foo foo" becomes "bar bar".
                            RDLogger.Debug("Original response.Contexts[" + i + "].Text:" + response.Contexts[i].Text);
                            response.Contexts[i].Text = sourceRegex.Replace(response.Contexts[i].Text, conf.Destination, matches.Count);
                            RDLogger.Debug("Replaced response.Contexts[" + i + "].Text:" + response.Contexts[i].Text);
                            // Alternatives are rewritten only when the rule matched the top text;
                            // an alternative that matches while the top text does not is left as
                            // is.
                            for (var j = 0; j < response.Contexts[i].NBest.Count; j++)
                            {
                                // Positions come from the alternative's own text, not the top
                                // text, because ReplaceAsrNBestWords maps them onto that
                                // alternative's words.
                                matches = Regex.Matches(response.Contexts[i].NBest[j].Text, conf.Source);
                                if (0 < matches.Count)
                                {
                                    for (var k = 0; k < matches.Count; k++)
                                    {
                                        RDLogger.Debug("Matches match[" + k + "].Value:" + matches[k].Value + " Index:" + matches[k].Index + " Length:" + matches[k].Length);
                                    }
                                    var (words, text) = ReplaceAsrNBestWords(response.Contexts[i].NBest[j].Words, response.Contexts[i].NBest[j].Text, matches, conf);
                                    response.Contexts[i].NBest[j].Words = words;
                                    response.Contexts[i].NBest[j].Text = text;
                                }
                            }

                            // Stops trying further rules for this context only, and only after a
                            // rule that matched; the next context starts again from the first
                            // rule.
                            if (conf.EarlyStopping.Equals(true))
                            {
                                RDLogger.Debug("ReplaceString Plugin EarlyStopping");
                                break;
                            }
                        }
                    }
                }
                RDLogger.Debug("ReplaceString Plugin Apply End");
                // Reached only when every context was processed without an exception, so a partly
                // rewritten response is never returned.
                res = JsonIO.ObjectToJson(response);

            }
            catch (Exception ex)
            {
                RDLogger.Debug("ReplaceString Plugin Apply Exception End");
                RDLogger.Debug(ex.StackTrace);
                // Any failure, including malformed input JSON or an unparsable confidence setting,
                // returns the input exactly as received.
                res = json;
            }
            return res;
        }

        /// <summary>
        /// Maps each match, located by character offset in text, onto the words whose Text values,
        /// counted in order, cover it. It returns the updated words and the rewritten text. Offsets
        /// are built by summing the Text lengths of the preceding words, so positions line up only
        /// when text is those word texts placed side by side.
        /// </summary>
        private (List<AsrNBestWord> words, string text) ReplaceAsrNBestWords(List<AsrNBestWord> words, string text, MatchCollection matches, ReplaceConfig conf)
        {
            Regex sourceRegex = new Regex(conf.Source);
            // Net change in total word-text length made by earlier matches, so woffset stays in
            // the coordinates of text.
            int shift = 0;
            for (var i = 0; i < matches.Count; i++)
            {
                // False until the first overlapping word of this match has taken the replacement;
                // later overlapping words take the Deleted settings instead.
                bool replaced = false;
                // nBestlistにはtextとtokenを組み合わせてある単語リストwordsがあるので、置換を反映する処理が必要
                // textでの置換をwords側に反映する
                // ここではまだ該当するwordsを配列番号で特定していなくて、text上位置で参照している
                int woffset = -shift;
                int before = words.Sum(w => w.Text.Length);
                // wlen holds the previous word's length so woffset advances before the
                // overlap test. wpos is the word that received the replacement, and wmax bounds
                // which later words merge into it.
                int wlen = 0;
                int wpos = 0;
                int wmax = 0;
                for (var j = 0; j < words.Count; j++)
                {
                    RDLogger.Debug("words[" + j + "] Text:" + words[j].Text + " Confidence:" + words[j].Confidence + " Pron:" + words[j].Pron);
                    // The exact string "0.0" turns the threshold off. Otherwise only words whose
                    // Confidence is at or below the parsed value are considered, and the rest are
                    // skipped, though their length still advances woffset.
                    if (!conf.SourceConfidence.Equals("0.0"))
                    {
                        if (!(words[j].Confidence <= float.Parse(conf.SourceConfidence)))
                        {
                            woffset += wlen;
                            wlen = words[j].Text.Length;
                            continue;
                        }
                    }
                    woffset += wlen;
                    // Worked example: words "ab", "cd", "ef", a match "bcd" at Index 1 with Length
                    // 3, and Destination "X". Word 0 spans 0 to 2 and overlaps, word 1 spans 2 to
                    // 4 and overlaps, and word 2 starts at 4 and does not.
                    wlen = words[j].Text.Length;
                    // match[i]で示す位置と範囲を、words[j].Textが含んでいたら置換対象
                    if (matches[i].Index < woffset + wlen && woffset < matches[i].Index + matches[i].Length)
                    {
                        string preText = String.Empty;
                        string postText = String.Empty;
                        if (woffset < matches[i].Index)
                        {
                            // words[j]の先頭側の文字は残す
                            preText = words[j].Text.Substring(0, matches[i].Index - woffset);
                        }
                        // The kept tail starts at the match end minus woffset: for word "cd" at
                        // offset 2 and a match ending at 3, postText is "d".
                        if (matches[i].Index + matches[i].Length < woffset + words[j].Text.Length)
                        {
                            // words[j]の終端側の文字は残す
                            postText = words[j].Text.Substring(words[j].Text.Length - (woffset + words[j].Text.Length - (matches[i].Index + matches[i].Length)));
                        }
                        RDLogger.Debug("preText:" + preText + " postText:" + postText);
                        if (replaced.Equals(false))
                        {
                            // 最初に見つけたwordsに対して置換を反映する
                            wpos = j;
                            RDLogger.Debug("Original response.Contexts[i].NBest[k].Words[" + wpos + "].Text:" + words[wpos].Text + " Pos:" + words[wpos].Pos + " Pron:" + words[wpos].Pron + " Confidence:" + words[wpos].Confidence);
                            RDLogger.Debug("conf.Source:" + conf.Source + " conf.Destination:" + conf.Destination);
                            // For word 0 in the example, preText is "a", the matched slice "bcd"
                            // becomes "X" and postText is empty, giving "aX". The whole
                            // replacement goes into this one word.
                            words[wpos].Text = String.Concat(preText, sourceRegex.Replace(text.Substring(matches[i].Index, matches[i].Length), conf.Destination, 1), postText);
                            // Computed from the new word text, so in the example it is min(3, 2),
                            // which is 2.
                            wmax = matches[i].Value.Length < words[wpos].Text.Length ? matches[i].Value.Length : words[wpos].Text.Length;
                            // The literal "original" keeps the existing value; any other string is
                            // used as given, and for confidence it must parse as a number or Apply
                            // falls back to its input.
                            words[wpos].Pos = conf.ReplacedPartOfSpeech.Equals("original") ? words[wpos].Pos : conf.ReplacedPartOfSpeech;
                            words[wpos].Confidence = conf.ReplacedConfidence.Equals("original") ? words[wpos].Confidence : double.Parse(conf.ReplacedConfidence);
                            RDLogger.Debug("Replaced response.Contexts[i].NBest[k].Words[" + wpos + "].Text:" + words[wpos].Text + " Pos:" + words[wpos].Pos + " Pron:" + words[wpos].Pron + " Confidence:" + words[wpos].Confidence);
                            replaced = true;
                        }
                        else
                        {
                            // 2つめ以降に置換対象にかかった単語は設定に従って置き換える
                            RDLogger.Debug("Original response.Contexts[i].NBest[k].Words[" + j + "].Text:" + words[j].Text);
                            // In the example, word 1 starts at 2, which is below 1 + 2, so its
                            // pronunciation is appended to word 0. Its part of speech is joined
                            // with a colon, or the configured one is appended. A later word
                            // starting at or past that bound merges nothing.
                            if (woffset < matches[i].Index + wmax)
                            {
                                // 置換対象にかかるwords[j]の読みと品詞は前のwords[wpos]にまとめる
                                words[wpos].Pron += words[j].Pron;
                                words[wpos].Pos += conf.ReplacedPartOfSpeech.Equals("original") ? ":" + words[j].Pos : conf.ReplacedPartOfSpeech;
                            }
                            // Unless DeletedText is "original", the word becomes DeletedText with
                            // any characters outside the match kept on either side, and its
                            // pronunciation is set to DeletedText too.
                            words[j].Text = conf.DeletedText.Equals("original") ? words[j].Text : String.Concat(preText, conf.DeletedText, postText);
                            words[j].Pron = conf.DeletedText.Equals("original") ? words[j].Pron : conf.DeletedText;
                            words[j].Pos = conf.DeletedPartOfSpeech.Equals("original") ? words[j].Pos : conf.DeletedPartOfSpeech;
                            words[j].Confidence = conf.DeletedConfidence.Equals("original") ? words[j].Confidence : double.Parse(conf.DeletedConfidence);
                            RDLogger.Debug("Replaced response.Contexts[i].NBest[k].Words[" + j + "].Text:" + words[j].Text + " Pos:" + words[j].Pos + " Pron:" + words[j].Pron + " Confidence:" + words[j].Confidence);
                        }
                    }
                }
                shift += words.Sum(w => w.Text.Length) - before;
            }
            // Runs after the word loop because the offsets in matches refer to the text before
            // replacement; rewriting text first would make the slice taken for the first
            // overlapping word read the wrong characters.
            // 後段の日本語整形機能がNBest側のTextで文脈（前とか後ろとか）を見るので、
            // words側に反映した置換をNBestのTextにも反映する
            RDLogger.Debug("Original response.Contexts[i].NBest[k].Text:" + text);
            // The same single-pass scheme as for the context text: every match found is
            // replaced in one left-to-right pass.
            text = sourceRegex.Replace(text, conf.Destination, matches.Count);
            RDLogger.Debug("Replaced response.Contexts[i].NBest[k].Text:" + text);
            return (words, text);
        }
    }
}

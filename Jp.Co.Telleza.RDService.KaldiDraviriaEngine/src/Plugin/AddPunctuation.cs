/*
 * Adds punctuation to each "final" recognition response, appends the punctuated text to a buffer
 * for that channel, and on "complete" returns the buffered transcript and clears the buffer. The
 * string Apply parses the JSON and branches on status. The private Apply walks every context and
 * n-best hypothesis and turns each word into a "text+pron+pos" token. It sends those tokens to the
 * external model through ExtRunner and writes the returned words back only when their count
 * matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using static Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin.IResultPlugin;


namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    public class AddPunctuation: IResultPlugin
    {
        /// <summary>
        /// Holds the punctuated text gathered for each channel number. Only channels 0 and 1 are
        /// seeded, so any other channel raises a lookup error, and the catch in Apply handles it.
        /// </summary>
        Dictionary<int, string> Text {get; set;} = new Dictionary<int, string>();

        public AddPunctuation()
        {
            Text[0] = string.Empty;
            Text[1] = string.Empty;
        }

        public bool SetParam(string command)
        {
            // Every command is rejected, because this always returns false.
            return false;
        }

        public string Apply(string json)
        {
            try
            {
                var rsp = JsonIO.JsonToObject<KaldiDraviriaResponse>(json);
                
                // Responses with any other status are only re-serialized.
                if(rsp.Status == "final")
                {
                    rsp = Apply(rsp);
                    // Only the first context's text is appended, with no separator between
                    // successive finals.
                    Text[(int)rsp.Ch!] += rsp.Contexts[0].Text;
                }
                else if(rsp.Status == "complete")
                {
                    rsp.Contexts[0].Text = Text[(int)rsp.Ch!];
                    // Clearing the buffer after reading it means the next utterance on this
                    // channel starts empty.
                    Text[(int)rsp.Ch!] = string.Empty;
                }

                return JsonIO.ObjectToJson<KaldiDraviriaResponse>(rsp);
            }
            catch
            {
                // On any failure, such as a parse error or an unseeded channel, the input JSON is
                // returned unchanged.
                return json;
            }
        }

        KaldiDraviriaResponse Apply(KaldiDraviriaResponse response)
        {
            foreach(var context in response.Contexts)
            {
                foreach (var nbest in context.NBest)
                {
                    var morphList = GetMorphList(nbest);
                    var resultWords = AddPuncht(morphList);
                    nbest.Text = SetPunctuationWord(nbest, resultWords);
                }

                // The context text follows the first hypothesis, so with no hypotheses it keeps
                // its earlier value.
                if(0 < context.NBest.Count)
                {
                    context.Text = context.NBest[0].Text;
                }
                else
                {
                    RDLogger.Warn("{0}: The number of NBest is 0.", RDLogger.CallerInfo());
                }
            }

            return response;
        }

        List<string> GetMorphList(AsrNBest nbest)
        {
            var list = new List<string>();
            foreach (var word in nbest.Words)
            {
                // A word with text "a", pron "b" and pos "c" becomes "a+b+c".
                list.Add(string.Join("+", word.Text, word.Pron, word.Pos));
            }

            return list;
        }

        List<string> AddPuncht(List<string> morphList)
        {
            // A fresh runner is used for each call, because an ExtRunner starts at most one
            // process.
            var runner = new ExtRunner();
            try
            {
                var resultWords = new List<string>();

                // 出力は検出した句読点込みの単語列
                runner.Run(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "python": "python3", new string[]{"punctuation.py", "punctuation.model"},
                (_, args) => {
                    if(! string.IsNullOrEmpty(args.Data))
                    {
                        // Each stdout line is split on single spaces and every token is appended,
                        // so several output lines merge into one list.
                        resultWords.AddRange(args.Data.Split(' ').ToList());
                    }
                },
                // 入力は形態素解析結果単語列
                new string[]{string.Join(" ", morphList)} );

                return resultWords;
            }
            catch(System.Exception ex)
            {
                RDLogger.Warn("{0}: Execution failed. [value = {1}]", RDLogger.CallerInfo(), ex);
                runner.Stop();

                // For any hypothesis that has words, this empty list fails the count check in
                // SetPunctuationWord, which leaves the text unchanged.
                return new List<string>();
            }
        }

        string SetPunctuationWord(AsrNBest nbest, List<string> wordList)
        {
            // Words are replaced by position, so the output must map one-to-one. For example, if 5
            // tokens come back for 4 words, the original text is kept.
            if (nbest.Words.Count != wordList.Count)
            {
                return nbest.Text;
            }

            string text = string.Empty;
            for (int i = 0; i < wordList.Count; i++)
            {
                nbest.Words[i].Text = wordList[i];
                // The words are joined with no separator.
                text += wordList[i];
            }
            return text;
        }
    }
}
